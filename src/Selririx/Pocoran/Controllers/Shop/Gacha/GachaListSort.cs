/*
 * Sort control for the gacha series list. Series and their list buttons are registered in pairs
 * through AddSeriesData. CreateSortList then builds a sales-ranked copy and applies the sort saved
 * in GachaListSortRecord. Sorting changes which series each existing button shows rather than
 * moving the buttons. buttonSort toggles the dropdown of sort buttons, a cover button closes it,
 * and the chosen sort and scroll position are stored in GachaListSortRecord.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Selririx.Framework;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Controllers.Common;

namespace Selririx.Pocoran.Controllers.Shop.Gacha
{
    public class GachaListSort : MonoBehaviour
    {
        public UICommonButton buttonSort;
        public Image sortTriangle;

        public GameObject rootButtons;
        public UICommonButton buttonCover;
        public UISwitchButton[] buttonArray;
        public Sprite[] buttonSpriteArray;

        /// <summary>
        /// Starts as NEW, so a non-forced request for NEW before any other sort does nothing.
        /// </summary>
        private SortType sortType;

        /// <summary>
        /// Set by CreateSortList; taps on sort buttons are ignored until then.
        /// </summary>
        private bool createdSortList = false;

        /// <summary>
        /// Series in registration order; entry i belongs to listButton[i].
        /// </summary>
        private List<GachaSeries> listDefault = new List<GachaSeries>();
        private List<GachaSeries> listSales = new List<GachaSeries>();

        private List<UIGachaSeriesListButton> listButton = new List<UIGachaSeriesListButton>();

        public enum SortType
        {
            NEW = 0,
            SALES = 1,
            VALUE = 2,
        };

        private void Awake()
        {
            GachaListSortRecord.Create();
        }

        private void Start()
        {
            SetupButton();
        }

        public void AddSeriesData(GachaSeries data, UIGachaSeriesListButton button)
        {
            listDefault.Add(data);
            listButton.Add(button);
        }

        /// <summary>
        /// Appends to listSales, so it expects every AddSeriesData call to be done first. The saved
        /// sort is applied with force, so the buttons are filled even when it equals the current
        /// sortType.
        /// </summary>
        public void CreateSortList(bool record_exist)
        {
            listSales.AddRange(listDefault);
            listSales.Sort(new GachaSeriesRankCompare());

            SortButtons((int)GachaListSortRecord.Instance.SortType, true);
            createdSortList = true;
        }

        private void SetupButton()
        {
            buttonSort.SetAction((btn) =>
            {
                PushSortButton();
            });
            buttonCover.SetAction((btn) =>
            {
                CloseButtons();
            });
            for (int index = 0, max = buttonArray.Length; index < max; index++)
            {
                buttonArray[index].SetAction((btn) =>
                {
                    SortButtons(btn);
                });
            }
        }

        private void PushSortButton()
        {
            if (rootButtons.activeSelf)
            {
                CloseButtons();
            }
            else
            {
                OpenButtons();
            }
        }

        private void OpenButtons()
        {
            rootButtons.SetActive(true);
            buttonCover.gameObject.SetActive(true);
            // Flips the triangle vertically while the dropdown is open; CloseButtons restores it.
            sortTriangle.transform.localScale = new Vector3(1f, -1f, 1f);
        }

        private void CloseButtons()
        {
            rootButtons.SetActive(false);
            buttonCover.gameObject.SetActive(false);
            sortTriangle.transform.localScale = new Vector3(1f, 1f, 1f);
        }

        private void SortButtons(UISwitchButton btn)
        {
            if (createdSortList == false)
            {
                return;
            }

            // The sort index is the number after the first underscore in the button's name, so
            // "Sort_1" gives 1 (SALES) and a name without an underscore gives 0 (NEW).
            string[] data = btn.name.Split('_');
            int num = (data.Length > 1) ? int.Parse(data[1]) : 0;
            SortButtons(num);
        }

        private void SortButtons(int num, bool force = false)
        {
            if (SortList((SortType)num, force)) {
                for (int index = 0, max = buttonArray.Length; index < max; index++)
                {
                    // Highlights the button whose array index equals the sort number, so
                    // buttonArray order must match the SortType values.
                    buttonArray[index].IsSelect = (num == index);
                }
                // The sort button's sprite changes only if a sprite exists at that index.
                if (num < buttonSpriteArray.Length)
                {
                    buttonSort.btn.image.sprite = buttonSpriteArray[num];
                }
            }
        }

        /// <summary>
        /// Returns true only when the list was redrawn and the choice saved to the record; VALUE
        /// and any unknown value show the default order.
        /// </summary>
        private bool SortList(SortType st, bool force = false)
        {
            if (force || sortType != st) {
                switch (st)
                {
                    case SortType.NEW:
                        ChangeButtons(listDefault);
                        break;
                    case SortType.SALES:
                        ChangeButtons(listSales);
                        break;
                    default:
                        ChangeButtons(listDefault);
                        break;
                }
                sortType = st;
                GachaListSortRecord.Instance.SortType = st;
                return true;
            }
            return false;
        }

        private void ChangeButtons(List<GachaSeries> list)
        {
            // The time is read once and passed to every button.
            var time = ApplicationMonoBehaviour<DateTimeManager>.Instance.SafeGetManagedTime();

            for (int index = 0, max = listButton.Count; index < max; index++)
            {
                // Stops at the shorter of the button list and the series list.
                if (index >= list.Count) break;

                listButton[index].ChangeInfo(list[index], time);
            }
        }

        public void SetupScroll(ScrollRect scroll)
        {
            GachaListSortRecord.Instance.SetupScrollRecord(scroll, listButton.Count);
        }

        public void RecordScroll(ScrollRect scroll)
        {
            GachaListSortRecord.Instance.RecordScrollInfo(scroll, listButton.Count);
        }
    }
}
