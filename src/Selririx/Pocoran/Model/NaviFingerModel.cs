/*
 * Holds one pointing-finger guide inside a story package, with its target, message, trigger keys
 * and screen position. IsTargetScene matches the active scene against the '&'-separated list from
 * Scenes. IsShow decides visibility from ShowKey or HideKey using items placed in the RoomEdit or
 * GardenEdit controllers, owned item state and tutorial flags.
 */
using System;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Utils;

using System.Linq;
using System.Collections.Generic;

namespace Selririx.Pocoran.Model
{
	[Serializable]
	public class NaviFingerModel
	{
		[NonSerialized]	public StoryModel story;
		[NonSerialized]	public StoryPackageModel package;

		public long packageId;
		public long fingerId;
		public string scene;
		public int priority;
		public string targetId;
		public string message;
		public string showKey;
		public string hideKey;
		public string animationKey;
		public string eventKey;
		public float x;
		public float y;

		private List<string> _scene;

		public StoryModel Story { get { return story; } }
		public StoryPackageModel Package { get { return package; } }
		public long PackageId { get { return packageId; } }
		public long FingerId { get { return fingerId; } }
		public string Scene { get { return scene; } }
		public int Priority { get { return priority; } }
		public string TargetId { get { return targetId; } }
		public string Message { get { return message; } }
		public string ShowKey { get { return showKey; } }
		public string HideKey { get { return hideKey; } }
		public string AnimationKey { get { return animationKey; } }
		public string EventKey { get { return eventKey; } }
		public float X { get { return x; } }
		public float Y { get { return y; } }

		public FingerInfoModel FingerInfo
		{
			get
			{
				return Framework.ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetFinger(fingerId);
			}
		}

		/// <summary>
		/// Besides an exact name match, a listing of "Outing" also accepts any scene whose
		/// lowercased name contains "field", e.g. "Field01".
		/// </summary>
		public bool IsTargetScene(string sceneName)
		{
			if (Scenes.Contains(sceneName)) {
				return true;
			}

			if (Scenes.Contains("Outing") && sceneName.ToLower().Contains("field")) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// Neither key means always shown; when ShowKey is set, HideKey is never consulted. The id
		/// after a "put:" or "used:" prefix is read with long.Parse, which throws on non-numeric
		/// text.
		/// </summary>
		public bool IsShow {
			get {
				if (string.IsNullOrEmpty(ShowKey) && string.IsNullOrEmpty(HideKey)) {
					return true;
				}

        bool ret = true;
				// ShowKey starts hidden; only a "put:<id>" key reveals the finger, once that id is
				// among the RoomEdit or GardenEdit controller's current items.
				if (!string.IsNullOrEmpty(ShowKey))
				{
					ret = false;

					if (ShowKey.Contains("put:")) {
						long itemId = long.Parse(ShowKey.Replace("put:", string.Empty));
						switch (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name) {
						case "RoomEdit":
							foreach (var item in Selririx.Framework.SingletonMonoBehaviour<Pocoran.Brains.RoomEditBrain>.Instance.interiorGroupEditController.currentItems) {
								if (item.itemId == itemId) {
									ret = true;
								}
							}
							break;
						case "GardenEdit":
							foreach (var item in Framework.SingletonMonoBehaviour<Pocoran.Brains.GardenEditBrain>.Instance.gardenGroupEditController.currentItems) {
								if (item.itemId == itemId) {
									ret = true;
									break;
								}
							}
							break;
						default:
							break;
						}
					}
				}
				else if (!string.IsNullOrEmpty(HideKey))
				{
					// HideKey starts shown; prefixes are tested with Contains in this order, and a
					// key matching none stays visible.
					ret = true;

					if (HideKey.Contains("used:")) {
						long itemId = long.Parse(HideKey.Replace("used:", string.Empty));
						if (OwnedItemManager.Instance.HasIdentifiedItem(itemId)) {
							// Hidden as soon as any identified item with this id reports Used();
							// if none is owned the finger stays shown.
							ret = OwnedItemManager.Instance.GetIdentifiedItems(itemId).TrueForAll(x => !x.Used());
						}
					}
					else if (HideKey.Contains("put:")) {
						long itemId = long.Parse(HideKey.Replace("put:", string.Empty));

						switch (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name) {
						case "RoomEdit":
							foreach (var item in Framework.SingletonMonoBehaviour<Pocoran.Brains.RoomEditBrain>.Instance.interiorGroupEditController.currentItems) {
								if (item.itemId == itemId) {
									ret = false;
									break;
								}
							}
							break;
						case "GardenEdit":
							foreach (var item in Framework.SingletonMonoBehaviour<Pocoran.Brains.GardenEditBrain>.Instance.gardenGroupEditController.currentItems) {
								if (item.itemId == itemId) {
									ret = false;
									break;
								}
							}
							break;
						}
					} else if (HideKey.Contains(StoryModel.TermShowFlowerbed)) {
						// Visible while the flowerbed flag is off or at least two of item 300008
						// are owned; flag on with a count of 1 hides it.
						int bloomingPlantItemCount = OwnedItemManager.Instance.GetCommodityItemCount(300008L);
						ret = (!TutorialStoryManager.Instance.IsShowFlowerbed || bloomingPlantItemCount >= 2);
					} else if (HideKey.Contains(StoryModel.TermHideFlowerbed)) {
						int bloomingPlantItemCount = OwnedItemManager.Instance.GetCommodityItemCount(300008L);
						// The inverse: visible only while the flag is on and fewer than two are
						// owned.
						ret = TutorialStoryManager.Instance.IsShowFlowerbed && bloomingPlantItemCount < 2;
					} else if (HideKey.Contains(StoryModel.TermStartShinka)) {
						ret = !TutorialStoryManager.Instance.IsStartShinka;
					}
				}
				return ret;
			}
		}

		/// <summary>
		/// Splits scene on '&amp;' and drops empty entries, so "Room&amp;&amp;Outing" yields Room
		/// and Outing; a null scene yields an empty list.
		/// </summary>
		public List<string> Scenes {
			get {
				_scene = new List<string>();
				if (Scene != null) {
					string[] scenes = Scene.Split(StoryModel.Sepalator, StringSplitOptions.RemoveEmptyEntries);
					foreach (var scene in scenes) {
						_scene.Add(scene);
					}
				}
				return _scene;
			}
		}
	}
}
