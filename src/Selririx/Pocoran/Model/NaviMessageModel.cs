/*
 * Holds one line of navigation dialogue in a story package: its order, text, speaking character
 * and screen position; the story and package links are not serialized.
 */
using System;

#region Usings for the character lookup

using Selririx.Pocoran.Managers;

#endregion

namespace Selririx.Pocoran.Model {
	[Serializable]
	public class NaviMessageModel {
		[NonSerialized] public StoryModel story;
		[NonSerialized] public StoryPackageModel package;

		public long packageId;
		public int order;
		public string message;

		#region Character and position

		public long characterId;
		public float x;
		public float y;

		#endregion

		public StoryModel Story { get { return story; } }

		public StoryPackageModel Package { get { return package; } }

		public long PackageId { get { return packageId; } }

		public int Order { get { return order; } }

		public string Message { get { return message; } }

		#region Character and position properties

		public long CharacterId {
			get { return characterId; }
		}

		public float X { get { return x; } }

		public float Y { get { return y; } }

		#endregion

		#region Character lookup

		/// <summary>
		/// Looks the character up by CharacterId in ServerMasterManager on each call; nothing is
		/// cached here.
		/// </summary>
		public CharacterInfoModel GetCharaceterModel()
		{
			return Framework.ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetCharacter(CharacterId);
		}

		#endregion
	};
}
