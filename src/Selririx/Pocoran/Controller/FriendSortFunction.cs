/*
 * Turns taps on sort and filter icons into typed choices. Awake builds two shared streams. The
 * first merges pointer-down events from the three sort images into OrderMethod values, and the
 * second does the same for the two filter images with FilterMethod values. SetOrderEnabled and
 * SetFilterEnabled hide every icon in a group and then show only the requested ones, using the
 * private lookups that map each value back to its image.
 */
using System;
using Selririx.Pocoran.Dao;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
	public class FriendSortFunction : MonoBehaviour
	{
		public Image newSort;

		public Image oldSort;

		public Image syllabarySort;

		public Image donateFilter;

		public Image giftFilter;

		public IObservable<OrderMethod> OnSelectSortMethodAsObservable { get; private set; }

		public IObservable<UserSortButtonController.FilterMethod> OnSelectFilterMethodAsObservable { get; private set; }

		private void Awake()
		{
			// Mapping: newSort gives relatedAtDesc, oldSort gives relatedAtAsc and syllabarySort
			// gives name. Publish plus RefCount lets all subscribers share one subscription to the
			// pointer triggers, and that subscription lasts only while at least one subscriber is
			// attached. The stream fires on pointer down, not on a full click.
			OnSelectSortMethodAsObservable = Observable.RefCount(Observable.Publish(Observable.Merge(Observable.Merge(ObservableTriggerExtensions.OnPointerDownAsObservable(newSort).Select((PointerEventData _) => OrderMethod.relatedAtDesc), ObservableTriggerExtensions.OnPointerDownAsObservable(oldSort).Select((PointerEventData _) => OrderMethod.relatedAtAsc)), ObservableTriggerExtensions.OnPointerDownAsObservable(syllabarySort).Select((PointerEventData _) => OrderMethod.name))));
			OnSelectFilterMethodAsObservable = Observable.RefCount(Observable.Publish(Observable.Merge(ObservableTriggerExtensions.OnPointerDownAsObservable(donateFilter).Select((PointerEventData _) => UserSortButtonController.FilterMethod.Donate), ObservableTriggerExtensions.OnPointerDownAsObservable(giftFilter).Select((PointerEventData _) => UserSortButtonController.FilterMethod.Gift))));
		}

		public void SetFilterEnabled(UserSortButtonController.FilterMethod[] enabledFilters)
		{
			// Hiding both filters first means a null or empty array leaves every filter hidden.
			// Listing the same value twice has no further effect.
			donateFilter.gameObject.SetActive(false);
			giftFilter.gameObject.SetActive(false);
			if (enabledFilters != null)
			{
				foreach (UserSortButtonController.FilterMethod filterMethod in enabledFilters)
				{
					Image imageByFilterMethod = GetImageByFilterMethod(filterMethod);
					if (imageByFilterMethod != null)
					{
						imageByFilterMethod.gameObject.SetActive(true);
					}
				}
			}
		}

		public void SetOrderEnabled(OrderMethod[] enabledOrders)
		{
			syllabarySort.gameObject.SetActive(false);
			oldSort.gameObject.SetActive(false);
			newSort.gameObject.SetActive(false);
			if (enabledOrders != null)
			{
				foreach (OrderMethod orderMethod in enabledOrders)
				{
					// Values that have no matching image map to null and are skipped.
					Image imageByOrderMethod = GetImageByOrderMethod(orderMethod);
					if (imageByOrderMethod != null)
					{
						imageByOrderMethod.gameObject.SetActive(true);
					}
				}
			}
		}

		private Image GetImageByOrderMethod(OrderMethod orderMethod)
		{
			switch (orderMethod)
			{
			case OrderMethod.name:
				return syllabarySort;
			case OrderMethod.relatedAtAsc:
				return oldSort;
			case OrderMethod.relatedAtDesc:
				return newSort;
			default:
				return null;
			}
		}

		private Image GetImageByFilterMethod(UserSortButtonController.FilterMethod filterMethod)
		{
			switch (filterMethod)
			{
			case UserSortButtonController.FilterMethod.Donate:
				return donateFilter;
			case UserSortButtonController.FilterMethod.Gift:
				return giftFilter;
			default:
				return null;
			}
		}
	}
}
