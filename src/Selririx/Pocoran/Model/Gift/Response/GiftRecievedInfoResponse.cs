using System;
using UnityEngine;

namespace Selririx.Pocoran.Model.Gift.Response{

	/// <summary>
	/// ギフト受け取り情報
	/// </summary>
	[Serializable]
	public class GiftRecievedInfoResponse : MonoBehaviour
	{

		/// <summary>
		/// 送信者ユーザアカウントID
		/// </summary>
		public long senderId;

		/// <summary>
		/// 受信者ユーザアカウントID
		/// </summary>
		public long receiverId;

		/// <summary>
		/// アイテムID
		/// </summary>
		public long itemId;

		/// <summary>
		/// メッセージ
		/// </summary>
		public string message;

		/// <summary>
		/// ギフトの送信日時
		/// </summary>
		public DateTime sentAt;
	}
}
