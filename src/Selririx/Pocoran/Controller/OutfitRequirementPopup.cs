/*
 * Fills the popup with one button for each gacha series in the field object's outfit requirement,
 * shows or hides the banner, wires the move and cancel actions, and opens it.
 */
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
	public class OutfitRequirementPopup : BasePopup
	{
		public GameObject gachaSeriesLayout;
		public GachaImageListButton gachaImagePrefab;
		public SingleBannerController banner;

		/// <summary>
		/// タスクに必要なコーデのガチャを並べて開く. 1つ目のボタンで onMove, 2つ目とカバーで onCancel
		/// </summary>
		public void SetInfo(MappedFieldObject info, Action onMove, Action onCancel, BannerModel bannerInfo, DateTime now)
		{
			var requirement = info != null ? info.outfitRequirement : null;
			if (requirement != null && requirement.gachaSeries != null && gachaImagePrefab != null && gachaSeriesLayout != null)
			{
				foreach (var seriesId in requirement.gachaSeries)
				{
					var series = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetGachaSeries(seriesId);
					// Series ids with no master entry are skipped, so fewer buttons than ids can
					// appear.
					if (series == null) continue;
					// Passing false keeps the prefab's local layout under the layout group.
					var button = Instantiate(gachaImagePrefab, gachaSeriesLayout.transform, false);
					button.SetInfo(series, GachaImageListButton.ImageType.menu, now);
				}
			}
			if (banner != null)
			{
				// The banner is hidden when there is no banner model.
				banner.gameObject.SetActive(bannerInfo != null);
				if (bannerInfo != null) banner.SetInfo(bannerInfo);
			}
			SetAction(onMove, onCancel);
			// Clicking the cover cancels, just as the second button does.
			SetCoverClickedAction(onCancel);
			Open();
		}
	}
}
