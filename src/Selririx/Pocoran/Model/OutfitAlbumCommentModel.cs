/*
 * Serializable shapes for one page of comments: the total count plus the comments with sender,
 * avatar, friend flag, text and send time.
 */
using System;

namespace Selririx.Pocoran.Model
{
	[Serializable]
	public class OutfitAlbumCommentResponse
	{
		public long total;
		public OutfitAlbumCommentResult[] result;
	}

	[Serializable]
	public class OutfitAlbumCommentResult
	{
		public long outfitAlbumCommentId;
		public long senderId;
		public string senderName;
		public UserAvatarTexture avatarImage;
		public bool isFriend;
		public string message;
		public DateTime sentAt;
	}
}
