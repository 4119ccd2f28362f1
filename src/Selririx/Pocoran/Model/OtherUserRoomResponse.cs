using System;
using System.Collections.Generic;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// 他ユーザーの部屋レスポンス
	/// </summary>
	[Serializable]
	public class OtherUserRoomResponse
	{
        /// <summary>
        /// 配置物情報
        /// </summary>
        public List<UserRoom> layout;

        /// <summary>
        /// 部屋の設定情報
        /// </summary>
        public List<UserRoomSetting> setting;
    }
}
