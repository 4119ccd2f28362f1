/*
 * Renders one row of an activity history list: who acted, their level, when it happened and which
 * kind of activity it was. SetInfos fills the row for an ActivityHistory and loads the avatar one
 * frame later. It picks a per-kind sub-item that is created lazily from a prefab and kept in
 * historyItemObjects, then shows only that sub-item. Tap subscriptions for the avatar and the
 * donated item are disposed and recreated on each fill, so a reused row reports only its current
 * history. Height, ThumbnailTexture and IsFriend expose layout and avatar state to the list code
 * that hosts these rows.
 */
using System;
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Triggers;
using Selririx.Pocoran.Utils;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
	public class HistoryThumbnailController : UIMonoBehaviour
	{
		/// <summary>
		/// Each value is also the slot index in historyItemObjects. SetInfos passes 1, 2 and 3 as
		/// literals for Greeting, Watering and VisitHistory, so reordering this enum would mix up
		/// the cached items.
		/// </summary>
		private enum ItemIndex
		{
			Donation,
			Greeting,
			Watering,
			VisitHistory,
			Gift
		}

		public GameObject avatarThumbnailNode;

		private AvatarCircleThumbnailController avatarThumbnail;

		public Text nameText;

		public Text levelText;

		public Text time;

		public RectTransform historyContainer;

		public GameObject donationItemFrame;

		public UIImageItem donationItem;

		public GameObject donationgHistoryPrefab;

		public GameObject greetingHistoryPrefab;

		public GameObject wateringHistoryPrefab;

		public GameObject visitHistoryPrefab;

		public GameObject giftHistoryPrefab;

		/// <summary>
		/// Holds one cached sub-item per ItemIndex. A slot stays null until that kind is first
		/// shown.
		/// </summary>
		private GameObject[] historyItemObjects = new GameObject[5];

		private LayoutElement element;

		private IDisposable onTapDonationImageDisposable;

		private IDisposable onTapThumbnailDisposable;

		public ActivityHistory History { get; set; }

		private LayoutElement Element
		{
			get
			{
				if (element == null)
				{
					element = GetComponent<LayoutElement>();
				}
				return element;
			}
		}

		public float Height
		{
			get
			{
				return Element.minHeight;
			}
		}

		/// <summary>
		/// Reads from the avatar controller, so it needs SetInfos to have run at least once.
		/// IsFriend below has the same requirement.
		/// </summary>
		public Texture ThumbnailTexture
		{
			get
			{
				return avatarThumbnail.Image.texture;
			}
		}

		public bool IsFriend
		{
			get
			{
				return avatarThumbnail.IsFriend;
			}
		}

		public void SetInfos(ActivityHistory history, TextureCache texCache, Action<UserProfile> onTapThumbnail, Action<HistoryThumbnailController> onTapDonationImage)
		{
			// If the same history object is set again, only the like-level icon is refreshed.
			// Texts, items and subscriptions are left as they were.
			if (History == history)
			{
				if (avatarThumbnail != null)
				{
					avatarThumbnail.LoadLikeLevelIconByProfile(history.profile);
				}
				return;
			}
			UserProfile profile = history.profile;
			History = history;
			Activity activity = history.activity;
			string name = profile.GetName();
			if (name.Length > 12)
			{
				name = name.Substring(0, 12) + "\u2026";
			}
			nameText.text = name;
			levelText.text = "Lv." + profile.level;
			// The time is converted to local time and formatted as, for example, 2020/01/31
			// 09:05:07 in 24-hour form.
			time.text = activity.actedAt.ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss");
			if (avatarThumbnail == null)
			{
				avatarThumbnail = AvatarCircleThumbnailController.Create(avatarThumbnailNode.transform, texCache);
			}
			// The avatar load is handed to CoroutineCommon.WaitForOneFrame instead of running
			// inline.
			CoroutineCommon.WaitForOneFrame(delegate
			{
				avatarThumbnail.Load(profile, 2u, history.thumb, history.maskedThumb, null);
			});
			// The previous donation-tap subscription is dropped first so that a reused row never
			// fires for an earlier history.
			if (onTapDonationImageDisposable != null)
			{
				onTapDonationImageDisposable.Dispose();
				onTapDonationImageDisposable = null;
			}
			string activityKind = activity.activityKind;
			// An activity kind outside these cases leaves the donation frame and the visible
			// sub-item exactly as the previous fill set them.
			switch (activityKind)
			{
			case "donation":
			case "gift":
			{
				ItemIndex index;
				GameObject prefab;
				if (activity.activityKind == "donation")
				{
					index = ItemIndex.Donation;
					prefab = donationgHistoryPrefab;
				}
				else
				{
					index = ItemIndex.Gift;
					prefab = giftHistoryPrefab;
				}
				GameObject active = CreateOrGetHistoryItem((int)index, prefab);
				donationItemFrame.SetActive(true);
				// The donated item is looked up by id in the server master data and drawn in
				// donationItem. Gift activities use the same donatedItemId field.
				ItemModel itemModel = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel(activity.donatedItemId);
				donationItem.LoadDispFromItemMaster(itemModel);
				onTapDonationImageDisposable = ObservableCustomTriggerExtensions.OnShortPointerClickAsObservable(donationItem.spriteImage).Subscribe((Action<PointerEventData>)delegate
				{
					onTapDonationImage(this);
				}).AddTo(base.gameObject);
				SetActiveHistoryItem(active);
				break;
			}
			case "greeting":
			{
				GameObject active2 = CreateOrGetHistoryItem(1, greetingHistoryPrefab);
				donationItemFrame.SetActive(false);
				SetActiveHistoryItem(active2);
				break;
			}
			case "visit":
			{
				GameObject active3 = CreateOrGetHistoryItem(3, visitHistoryPrefab);
				donationItemFrame.SetActive(false);
				SetActiveHistoryItem(active3);
				break;
			}
			case "watering":
			{
				GameObject active4 = CreateOrGetHistoryItem(2, wateringHistoryPrefab);
				donationItemFrame.SetActive(false);
				SetActiveHistoryItem(active4);
				break;
			}
			}
			if (onTapThumbnailDisposable != null)
			{
				onTapThumbnailDisposable.Dispose();
				onTapThumbnailDisposable = null;
			}
			// The handler reads History when the tap happens, so it always passes the profile of
			// the history currently shown.
			onTapThumbnailDisposable = ObservableCustomTriggerExtensions.OnShortPointerClickAsObservable(avatarThumbnail).Subscribe((Action<PointerEventData>)delegate
			{
				onTapThumbnail(History.profile);
			});
		}

		/// <summary>
		/// Activates only the matching cached item and deactivates the others. Empty slots are
		/// skipped.
		/// </summary>
		private void SetActiveHistoryItem(GameObject active)
		{
			for (int i = 0; i < historyItemObjects.Length; i++)
			{
				if (historyItemObjects[i] != null)
				{
					historyItemObjects[i].SetActive(historyItemObjects[i] == active);
				}
			}
		}

		private GameObject CreateOrGetHistoryItem(int index, GameObject prefab)
		{
			GameObject result;
			if (historyItemObjects[index] == null)
			{
				// A new item is parented under historyContainer, with its local scale reset to one
				// and its local position reset to zero.
				result = (historyItemObjects[index] = UnityEngine.Object.Instantiate<GameObject>(prefab));
				result.transform.SetParent(historyContainer);
				result.transform.localScale = Vector2.one;
				result.transform.localPosition = Vector2.zero;
			}
			else
			{
				result = historyItemObjects[index];
			}
			return result;
		}
	}
}
