using System;
using Selririx.Pocoran.Model;
using SQLite4Unity3d;

namespace Selririx.Pocoran.Models
{
	/// <summary>
	/// フレンド(他ユーザー)のプロフィール。端末のDBにも保存する
	/// </summary>
	[Serializable]
	public class UserProfileForFriendSqlite : UserProfile
	{
		/// <summary>
		/// 部屋に来た人へのメッセージ
		/// </summary>
		public string hostingMessage;
	}
}
