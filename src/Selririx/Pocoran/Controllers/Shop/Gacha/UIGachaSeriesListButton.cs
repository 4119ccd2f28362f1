/*
 * List button for a gacha series. Its banner sprite comes from GachaListSortRecord's cache when
 * possible, and otherwise from an asset bundle. After a load, the sprite is cached and the bundle
 * is unloaded once the image is enabled. ChangeInfo swaps the series shown on an existing button
 * using only the cache. The new badge follows the series' IsNew, except that SetInfo suppresses it
 * while a record exists.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Util;
using UnityEngine.UI;
using JsonFx;
using System;
namespace Selririx.Pocoran.Controllers.Shop.Gacha
{
	public class UIGachaSeriesListButton : UIImageButton
	{
		public GachaSeries info;
		public UIImageItem item;
		public Image imgNew;

		public bool SetInfo (GachaSeries info, DateTime now, bool isSyncLoadIfPossible = false)
		{
			this.info = info;

			// On a cache hit, the sprite is assigned but kept hidden and no load starts. The false
			// result tells the caller that nothing was loaded.
			if (GachaListSortRecord.Exist && GachaListSortRecord.Instance.ContainsId (info.seriesId)) {
				item.spriteImage.sprite = GachaListSortRecord.Instance.GetSprite (info.seriesId);
				item.spriteImage.enabled = false;
				imgNew.enabled = false;
				return false;
			}
			// CompleteLoadImage runs when the load finishes.
			item.LoadFromAssetBundle (info.imageUrl, isSyncLoadIfPossible, CompleteLoadImage);
			if (GachaListSortRecord.Exist) {
				imgNew.enabled = false;
			} else {
				if (info.IsNew (now)) {
					imgNew.enabled = true;
				} else {
					imgNew.enabled = false;
				}
			}
			return true;
		}

		/// <summary>
		/// Polls once per frame until the image is enabled, then unloads the bundle.
		/// </summary>
		private	IEnumerator ReleaseBundle (string bundle_id)
		{
			while (!item.spriteImage.enabled) {
				yield return null;
			}

			AssetBundleManager.Instance.UnloadAssetBundle (bundle_id);

			yield break;
		}

		public void ChangeInfo (GachaSeries info, DateTime now)
		{
			if (this.info.seriesId != info.seriesId) {
				this.info = info;

				if (GachaListSortRecord.Exist) {
					item.spriteImage.sprite = GachaListSortRecord.Instance.GetSprite (info.seriesId);
				}
			}

			// The image is enabled only when a sprite is present, for example one taken from the
			// cache above.
			item.spriteImage.enabled = !(item.spriteImage.sprite == null);
			imgNew.enabled = info.IsNew (now);
		}

		private void CompleteLoadImage ()
		{
			if (GachaListSortRecord.Instance != null) {
				GachaListSortRecord.Instance.AddSprite (this.info.seriesId, this.item.spriteImage.sprite);
			}
			// The bundle id is the image URL lowercased.
			StartCoroutine (ReleaseBundle (this.info.imageUrl.ToLower ()));
		}
	}
}
