/*
 * Pairs another user's simple profile with their chosen outfit album for JSON.
 */
using System;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Model {
	//for json
	[Serializable]
	public class EveryonesOutfitUserInfo {
		public OtherUserSimpleProfile profile;
		public SpecifiedOutfitAlbum specifiedOutfitAlbum;
	}
}
