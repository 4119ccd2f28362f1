/*
 * Describes one banner: image, action URL, display order, optional open and close times and an
 * optional condition. CheckCondition joins the time window from IsPeriod with the parsed Condition
 * to decide whether the banner applies to a user at a given moment. Unity serialization keeps the
 * nullable times in the private openAt and closeAt strings through the callback hooks. The empty
 * subclasses give each placement its own type with identical behavior.
 */
using System;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;
using SQLite4Unity3d;
using UnityEngine;

namespace Selririx.Pocoran.Model
{
	[Serializable]
	public class BannerModel : RecordBase, ISerializationCallbackReceiver
	{
		public string id;

		[PrimaryKey]
		public string imageUrl;

		public string actionUrl;

		public int order;

		[JsonFx.Json.JsonName("openAt")]
		public DateTime? OpenAt { get; set; }

		[JsonFx.Json.JsonName("closeAt")]
		public DateTime? CloseAt { get; set; }

		[SerializeField] private string openAt;
		[SerializeField] private string closeAt;

		public string condition;

		public enum Placement
		{
			shop_top,
			shop_bottom,
			item_top,
			item_bottom,
			quest,
			friend_top,
			how_to_play,
			coordinate_album_top,
			event_description,
		}

		public enum Condition
		{
			Unknown = -1,
			None,
			NoDiamond
		};

		public string GetId()
		{
			return id;
		}

		public string GetBundleId()
		{
			return imageUrl;
		}

		public string GetSchema()
		{
			return actionUrl;
		}

		public int GetOrder()
		{
			return order;
		}

		public bool HasSchema { get { return !string.IsNullOrEmpty(GetSchema()); } }

		/// <summary>
		/// With no action URL the callback is invoked here directly, so onFinishedAction runs in
		/// both branches; a null callback is skipped.
		/// </summary>
		public void OnTouchedAction(Action onFinishedAction = null)
		{
			if (HasSchema)
			{
				UrlSchemeUtil.Execute(GetSchema(), onFinishedAction, true);
			}
			else if (onFinishedAction != null)
			{
				onFinishedAction();
			}
		}

		/// <summary>
		/// Both bounds are inclusive and a null bound is open: with OpenAt 10:00, a now of exactly
		/// 10:00 passes and 09:59 fails.
		/// </summary>
		public bool IsPeriod(DateTime now)
		{
			if (OpenAt != null && now < OpenAt) return false;
			if (CloseAt != null && now > CloseAt) return false;
			return true;
		}

		/// <summary>
		/// Matching ignores case, so "nodiamond" gives NoDiamond; any string Enum.Parse rejects
		/// yields Unknown instead of throwing.
		/// </summary>
		public Condition GetCondition()
		{
			if (string.IsNullOrEmpty(condition))
			{
				return Condition.None;
			}
			try
			{
				return (Condition) (Enum.Parse(typeof(Condition), condition, true));
			}
			catch (Exception)
			{
				return Condition.Unknown;
			}
		}

		public bool CheckCondition(DateTime now, UserStatus userStatus)
		{
			if (!IsPeriod(now)) {
				return false;
			}
			Condition cond = GetCondition();
			switch (cond)
			{
				case Condition.Unknown:
					// parse error
					return false;
				case Condition.None:
					return true;
				// NoDiamond holds for users who never purchased, or whose first purchase falls
				// outside this banner's window; e.g. a purchase before OpenAt still shows the
				// banner.
				case Condition.NoDiamond:
					if (userStatus == null) {
						return false;
					}
					if (userStatus.FirstPurchasedAt == null || !IsPeriod(userStatus.FirstPurchasedAt.Value)) {
						return true;
					}
					return false;
			}
			return false;
		}

		public virtual void OnBeforeSerialize()
		{
			this.openAt = OpenAt.ToString();
			this.closeAt = CloseAt.ToString();
		}

		public virtual void OnAfterDeserialize()
		{
			this.OpenAt = ValueUtils.ParseDateTime(openAt);
			this.CloseAt = ValueUtils.ParseDateTime(closeAt);
		}
	}

	[Serializable]
	public class QuestBannerModel : BannerModel
	{
	}

	[Serializable]
	public class ShopTopBannerModel : BannerModel
	{
	}

	[Serializable]
	public class ShopBottomBannerModel : BannerModel
	{
	}

	[Serializable]
	public class ItemTopBannerModel : BannerModel
	{
	}

	[Serializable]
	public class ItemBottomBannerModel : BannerModel
	{
	}

	[Serializable]
	public class FriendTopBannerModel : BannerModel
	{
	}

	[Serializable]
	public class CoordinateAlbumTopBannerModel : BannerModel
	{
	}

	[Serializable]
	public class EventDescriptionBannerModel : BannerModel
	{
	}

	[Serializable]
	public class SubmenuBannerModel : BannerModel
	{
	}
}
