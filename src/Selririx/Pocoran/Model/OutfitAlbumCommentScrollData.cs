/*
 * Wraps one comment for the list; IsOwn marks comments sent by the current user.
 */
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Model
{
	public class OutfitAlbumCommentScrollData
	{
		public OutfitAlbumCommentResult commentInfo;

		public bool IsOwn => commentInfo.senderId == UserSettings.GetId();
	}
}
