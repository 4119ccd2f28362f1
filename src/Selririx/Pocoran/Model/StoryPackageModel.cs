/*
 * Holds one step of a story: its order, end terms, navigation messages and guide fingers. End
 * terms are '&'-separated and cached in Terms on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selririx.Pocoran.Utils;
using SceneManager = UnityEngine.SceneManagement.SceneManager;

namespace Selririx.Pocoran.Model {
	[Serializable]
	public class StoryPackageModel {
		public long packageId;
		public long PackageId { get { return packageId; } }

		public int order;
		public int Order { get { return order; } }

		public string end;
		public string End { get { return end; } }

		[NonSerialized]	public StoryModel story;
		public StoryModel Story { get { return story; } }

		public List<NaviMessageModel> messages;
		public List<NaviFingerModel> fingers;

		public List<NaviMessageModel> Messages { get { return messages; } }
		public List<NaviFingerModel> Fingers { get { return fingers; } }

		private List<string> terms;
		public List<string> Terms {
			get {
				if (terms == null) {
					if (!string.IsNullOrEmpty(End)) {
						terms = End.Split(StoryModel.Sepalator, StringSplitOptions.RemoveEmptyEntries).ToList();
					} else {
						terms = new List<string>();
					}
				}
				return terms;
			}
		}

		/// <summary>
		/// Compares whole terms exactly, so key "used:5" matches only a term equal to it; an empty
		/// end always matches.
		/// </summary>
		public bool IsEndKey(string key) {

			// パッケージ完了条件が無ければ完了条件を満たす
			if (string.IsNullOrEmpty(End) || Terms.Contains(key)) {
				return true;
			}
			return false;
		}

		public List<NaviFingerModel> GetCurrentSceneFingers()
		{
			string sceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
			// Keeps fingers whose scene list accepts the active scene name.
			return Fingers.FindAll(a => a.IsTargetScene(sceneName));
		}

		public bool HasMessage { get{ return this.Messages != null && this.Messages.Count > 0; } }

		/// <summary>
		/// Returns true when there is no end, or any "used:&lt;id&gt;" term names an id in itemIds;
		/// e.g. end "used:5&amp;get:7" with ids [5] is true.
		/// </summary>
		public bool CheckUsedKey(List<long> itemIds) {
			if (string.IsNullOrEmpty(End)) {
				return true;
			}

			foreach (var term in Terms) {

				if (term.Contains(StoryModel.TermUsed)) {
					long itemId = 0;
					if (long.TryParse(term.Replace(StoryModel.TermUsed, string.Empty), out itemId)) {
						if (itemIds.Contains(itemId)) {
							return true;
						}
					}
				}
			}
			return false;
		}
	};
}
