/*
 * Shows a like level's icon, taking sprites from one sheet that all instances share through static
 * fields. The first call, or the first after the marker object is gone, creates a marker
 * GameObject. It waits until the server master manager reports init, then loads the
 * "likelevelicon" bundle and copies its assets into a dictionary keyed by asset name. Calls made
 * before that dictionary exists wait for it, then apply the sprite only if their level id is still
 * the latest one requested. The bundle subscription is tied to the marker object, so destroying it
 * ends the subscription.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using Selririx.Pocoran.Model;
using Selririx.Framework;
using Selririx.Pocoran.Utils;
using UniRx;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using UN = UnityEngine;

namespace Selririx.Pocoran.Controller
{
	public class LikeLevelIconController : MonoBehaviour
	{
		[SerializeField]
		private Image likeLevelIconImage;

		/// <summary>
		/// Id of the most recent request; pending callbacks compare against it to drop stale
		/// results.
		/// </summary>
		private long currentLoadingLevelId;

		private static GameObject iconSpriteSheetSession;

		private static Dictionary<string, Sprite> iconSpriteSheet;

		public LikeLevelIconController()
		{
		}

		public void SetVisibility(bool isVisible)
		{
			this.likeLevelIconImage.gameObject.SetActive(isVisible);
		}

		public void LoadLikeLevelIcon(LikeLevelModel likeLevelModel)
		{
			if (likeLevelModel == null)
			{
				this.SetVisibility(false);
				return;
			}
			// Hiding only when the id changes leaves the shown icon in place while the same level
			// is reloaded.
			if (this.currentLoadingLevelId != likeLevelModel.id)
			{
				this.SetVisibility(false);
			}
			this.currentLoadingLevelId = likeLevelModel.id;
			// Unity's overloaded equality makes a destroyed marker compare as null, so a destroyed
			// marker triggers a fresh load. Clearing the sheet first makes every caller wait for
			// that new load.
			if (LikeLevelIconController.iconSpriteSheetSession == null)
			{
				LikeLevelIconController.iconSpriteSheet = null;
				LikeLevelIconController.iconSpriteSheetSession = new GameObject("iconSpriteSheetSession");
				CoroutineCommon.WaitForCondition(() => ApplicationMonoBehaviour<ServerMasterManager>.Instance.IsInit(), delegate
				{
					AssetBundleInfo assetBundleInfo = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetAssetBundleInfo("likelevelicon");
					DisposableExtensions.AddTo(SingletonMonoBehaviour<AssetBundleManager>.Instance.Load("likelevelicon", true).Subscribe(delegate(AssetBundleInfo _)
					{
						ApplicationMonoBehaviour<AssetBundleStorage>.Instance.SetMinStatus("likelevelicon");
						Dictionary<string, Sprite> loadedSprites = new Dictionary<string, Sprite>();
						using (Dictionary<string, UnityEngine.Object>.Enumerator enumerator = assetBundleInfo.GetAssets().GetEnumerator())
						{
							while (enumerator.MoveNext())
							{
								KeyValuePair<string, UnityEngine.Object> current = enumerator.Current;
								// Assets that are not sprites are stored as null. UpdateView
								// treats a null entry as not found.
								loadedSprites[current.Key] = (current.Value as Sprite);
								Debug.Log("[LikeLevelIconController] Sprite:" + current.Key + " loaded");
							}
						}
						LikeLevelIconController.iconSpriteSheet = loadedSprites;
					}), LikeLevelIconController.iconSpriteSheetSession);
				});
			}
			if (LikeLevelIconController.iconSpriteSheet == null)
			{
				// The wait also ends when this component's GameObject compares as null, so a
				// destroyed controller stops waiting.
				CoroutineCommon.WaitForCondition(() => (LikeLevelIconController.iconSpriteSheet != null) || base.gameObject == null, delegate
				{
					if (LikeLevelIconController.iconSpriteSheet == null || base.gameObject == null)
					{
						Debug.Log("[LoadLikeLevelIcon] iconSpriteSheet or gameObject is null");
						return;
					}
					// For example, requesting id 5 and then id 7 before the sheet is ready sets
					// currentLoadingLevelId to 7, so the callback for 5 returns here without
					// touching the image.
					if (this.currentLoadingLevelId != likeLevelModel.id)
					{
						Debug.Log("[LoadLikeLevelIcon] currentLoadingLevelId => " + this.currentLoadingLevelId);
						Debug.Log("[LoadLikeLevelIcon] likeLevelModel.id => " + likeLevelModel.id);
						return;
					}
					this.UpdateView(likeLevelModel.IconSpriteName);
				});
			}
			else
			{
				this.UpdateView(likeLevelModel.IconSpriteName);
			}
		}

		/// <summary>
		/// Needs iconSpriteSheet to be non-null. Both callers reach this only after checking or
		/// awaiting that.
		/// </summary>
		private void UpdateView(string spriteName)
		{
			Sprite sprite = null;
			Debug.Log("[LoadLikeLevelIcon] iconSpriteSheet => " + spriteName);
			if (LikeLevelIconController.iconSpriteSheet.TryGetValue(spriteName, out sprite) && sprite != null)
			{
				this.likeLevelIconImage.sprite = sprite;
				this.SetVisibility(true);
			}
			else
			{
				Debug.LogWarning("sprite image not found." + spriteName + "...");
				this.SetVisibility(false);
			}
		}
	}
}
