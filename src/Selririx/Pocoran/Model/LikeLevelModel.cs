/*
 * Describes one like level, with its like count, prizes and showcase, and derives asset names by
 * wrapping assetBundleId in fixed text. StartAt is carried through the private startAt string by
 * the serialization callbacks. Only ShopLabelAssetBundleName consults ServerMasterManager; the
 * other names come from the id alone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Selririx.Pocoran.Manager;
using Selririx.Framework;
using JsonFx.Json;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Model
{
	[System.Serializable]
	public class LikeLevelModel : ISerializationCallbackReceiver
	{
		public const string IconSpriteSheetName = "likelevelicon";

		public long id;
		public string name;
		public long likeCount;
		public string assetBundleId;

		[JsonName( "startAt" )]
		public DateTime StartAt { get; private set; }

		public LikeLevelPrize[] prizes;

		public string IconSpriteName
		{
			get { return "likelevel_" + assetBundleId + "_icon"; }
		}

		public string MedalAssetBundleName
		{
			get { return "likelevel_" + assetBundleId + "_medal_png"; }
		}

		public string LabelAssetBundleName
		{
			get { return "likelevel_" + assetBundleId + "_label_png"; }
		}

		/// <summary>
		/// Prefers a shop-specific label bundle and falls back to LabelAssetBundleName when
		/// ServerMasterManager has no info for it; e.g. id "gold" first tries
		/// "likelevel_gold_label_shop_png".
		/// </summary>
		public string ShopLabelAssetBundleName
		{
			get
			{
				string bundleName = "likelevel_" + assetBundleId + "_label_shop_png";
				var info = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetAssetBundleInfo( bundleName );
				if ( info == null )
				{
					return LabelAssetBundleName;
				}
				else
				{
					return bundleName;
				}
			}
		}

		public string RankListCellAassetBundleName
		{
			get { return "likelevel_" + assetBundleId + "_cell_icon_png"; }
		}

		/// <summary>
		/// Removes every "star_" from the id, so "star_gold" gives "likelevel_gold_cell_bg_png",
		/// while the cell icon name keeps the full id.
		/// </summary>
		public string RankListCellBgAassetBundleName
		{
			get { return "likelevel_" + assetBundleId.Replace( "star_", string.Empty ) + "_cell_bg_png"; }
		}

		/// <summary>
		/// ショーケースコード
		/// </summary>
		public string showcaseCode;

		public List<Showcase> Showcase { get; set; }

		// ISerializationCallbackReceiverの実装

		[SerializeField] private string startAt;

		public virtual void OnBeforeSerialize()
		{
			startAt = StartAt.ToString();
		}

		public virtual void OnAfterDeserialize()
		{
			StartAt = ValueUtils.ParseDateTime( startAt );
		}
	}
}
