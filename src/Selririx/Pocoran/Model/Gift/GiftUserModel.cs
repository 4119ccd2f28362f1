using System;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Model.Gift {

	/// <summary>
	/// Gift User Model
	/// </summary>
	[Serializable]
	public class GiftUserModel {

		/// <summary>
		/// 画像プレビュー
		/// </summary>
		public UserAvatarTexture userAvatarImage;
		/// <summary>
		/// These getters return the public fields as they are, so assigning a field changes what
		/// the getter reports.
		/// </summary>
		public UserAvatarTexture Thumbnail
		{
			get { return userAvatarImage; }
		}

		public UserProfile userProfile;
		public UserProfile Profile
		{
			get { return userProfile; }
		}

		/// <summary>
		/// 送信回数
		/// </summary>
		public long sendGiftCount = 0;

		public long SendGiftCount
		{
			get { return sendGiftCount; }
		}

		/// <summary>
		/// 受信回数
		/// </summary>
		public long receiveGiftCount = 0;

		public long ReceiveGiftCount
		{
			get { return receiveGiftCount; }
		}
	}
}
