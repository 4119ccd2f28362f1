/*
 * Drives the friend list sort button and its dropdown. Awake creates the dropdown, applies
 * newest-first order and subscribes to its sort and filter choices; each choice changes the button
 * sprite and closes the dropdown. The chosen order is stored in PlayerPrefs, and a change from the
 * stored order clears the cached other-user rows in the local database. Picking a filter sets
 * newest-first order, and picking any order clears the filter.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Selririx.Pocoran.Dao;
using UniRx;
using Selririx.Framework;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Controller
{
    public class UserSortButtonController : UIMonoBehaviour
    {
        public FriendSortFunction friendSortFunctionPrefab;
        private FriendSortFunction friendSortFunction;

        public Image sortButton;
        public Button triangleButton;

        private GameObject buttonContainer;

        private OrderMethod orderMethod;
        private FilterMethod filterMethod = FilterMethod.None;

        private const string PlayerPrefsKey = "FriendSortOrderKey";

        public enum FilterMethod
        {
            None,
            Donate,
            Gift
        }

        public Sprite newSortSprite;
        public Sprite oldSortSprite;
        public Sprite syllabarySortSprite;

        public Sprite donateFilterSprite;
        public Sprite giftFilterSprite;

        /// <summary>
        /// These forward to the instance made in Awake, so they can be read only after Awake.
        /// </summary>
        public IObservable<OrderMethod> OnSelectSortMethodAsObservable => friendSortFunction.OnSelectSortMethodAsObservable;
        public IObservable<FilterMethod> OnSelectFilterMethodAsObservable => friendSortFunction.OnSelectFilterMethodAsObservable;

        public OrderMethod CurrentOrder => orderMethod;

        public FilterMethod CurrentFilter => filterMethod;

        public bool IsInit { get; set; }

        public bool IsShow
        {
            // The dropdown is a separate instance, and its active state is the shown state;
            // SetDropDownParent can move it elsewhere in the hierarchy.
            get { return buttonContainer.GetActive(); }
            set
            {
                buttonContainer.SetActive(value);
                if (value)
                {
                    // Flips the triangle upside down while the dropdown is open.
                    triangleButton.image.transform.localScale = new Vector3(1, -1, 1);
                }
                else
                {
                    triangleButton.image.transform.localScale = Vector3.one;
                }
            }
        }

        void Awake()
        {
            friendSortFunction = Instantiate(friendSortFunctionPrefab);
            buttonContainer = friendSortFunction.gameObject;

            // Runs before the subscriptions, so this start-up order comes from Awake, not from a
            // dropdown event; if a different order was saved last time, the database is cleared
            // here.
            ChangeOrderMethod(OrderMethod.relatedAtDesc);

            triangleButton.onClick.AddListener(() => { IsShow = !IsShow; });

            // A sort choice is ignored only when it equals the current order and no filter is set;
            // with a filter active, the same order still applies and clears the filter.
            friendSortFunction.OnSelectSortMethodAsObservable
                .Where(x => (CurrentOrder != x || CurrentFilter != FilterMethod.None))
                .Subscribe(x => { ChangeOrderMethod(x); }).AddTo(gameObject);
            friendSortFunction.OnSelectFilterMethodAsObservable.Subscribe(x => { ChangeFilterMethod(x); }).AddTo(gameObject);

            IsShow = false;
            IsInit = true;
        }

        public void ChangeOrderMethod(OrderMethod orderMethod)
        {
            this.orderMethod = orderMethod;
            // Any order change drops the filter.
            filterMethod = FilterMethod.None;

            // ソート順が違ったら、dbを空に
            if (CurrentOrder.ToString() != PlayerPrefs.GetString(PlayerPrefsKey))
            {
                Rdb.Instance.DeleteAll<OtherUserInformationForSqlite>();
            }

            switch (orderMethod)
            {
                case OrderMethod.relatedAtDesc:
                    sortButton.sprite = newSortSprite;
                    break;
                case OrderMethod.relatedAtAsc:
                    sortButton.sprite = oldSortSprite;
                    break;
                case OrderMethod.name:
                    sortButton.sprite = syllabarySortSprite;
                    break;
            }

            // Saved after the comparison, so the next call compares against this order.
            PlayerPrefs.SetString(PlayerPrefsKey, orderMethod.ToString());

            IsShow = false;
        }

        public void ChangeFilterMethod(FilterMethod filterMethod)
        {
            this.filterMethod = filterMethod;
            switch (filterMethod)
            {
                case FilterMethod.Donate:
                    // Filters set the order field directly instead of calling ChangeOrderMethod,
                    // so neither PlayerPrefs nor the database is touched.
                    orderMethod = OrderMethod.relatedAtDesc;
                    sortButton.sprite = donateFilterSprite;
                    break;
                case FilterMethod.Gift:
                    orderMethod = OrderMethod.relatedAtDesc;
                    sortButton.sprite = giftFilterSprite;
                    break;
                // None updates the field and returns, leaving the sprite and dropdown as they
                // were.
                default:
                    return;
            }

            IsShow = false;
        }

        public void SetFilterEnabled(FilterMethod[] enabledFilters)
        {
            friendSortFunction.SetFilterEnabled(enabledFilters);
        }

        public void SetOrderEnabled(OrderMethod[] enabledOrders)
        {
            friendSortFunction.SetOrderEnabled(enabledOrders);
        }

        public void SetDropDownParent(Transform transform)
        {
            // Passing false keeps the dropdown's local position, rotation and scale under the new
            // parent.
            buttonContainer.transform.SetParent(transform, false);
        }
    }
}
