using System;
using UnityEngine;

namespace Selririx.Pocoran.Model.Gift.Response{
	/// <summary>
	/// ギフトを送ったユーザー一覧
	/// </summary>
	[Serializable]
	public class GiftUsersResponse{
		/// <summary>
		/// リストのサイズ
		/// </summary>
		public long total;

		/// <summary>
		/// ページ数
		/// </summary>
		public long page;

		/// <summary>
		/// 受信者の状態
		/// </summary>
		public GiftUserModel[] receiverStatus;
	}
}
