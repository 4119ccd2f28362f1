/*
 * Gift-screen table of fashion items. It keeps a FashionItemTableInfo that both filters the listed
 * items and records the selected owned ids. Arrow setup and removal of the wearing tab from the
 * all-items group happen only on the first Open, but the info is reinitialized on every Open
 * before it goes to the base table. Selecting a cell makes that item the only selection and
 * refreshes the cells, while Add, Remove and Clear change the selection without a refresh.
 */
using UnityEngine;
using UnityEngine.UI;

using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Controllers.Item;
using Selririx.Pocoran.Controller;

namespace Selririx.Pocoran.Controller.Gift {
    public class FashionItemTableController : ItemTableController {
        [SerializeField]
        private ArrowObjectController arrowTab;
        [SerializeField]
        private ScrollRect scrollTab;

        private FashionItemTableInfo fashionItemTableInfo;
        
        [SerializeField]
        private TabBaseCellController allWearingTab; // 「すべて」タブから「着用済み」を抜く

        public void Open<T>(bool canSendGift, string initialTab, string initialSubTab, System.Func<T, bool> onSelectAction, FashionItemTableInfo itemTableInfo) where T : TabBaseItemController {
            if (!IsInitialized) {
                arrowTab.Init(() => {
                    return scrollTab.content.sizeDelta.x > 1081;                        // タブに矢印を表示するか
                }, () => {
                    return scrollTab.horizontalNormalizedPosition < 1.0f;               // タブの左矢印を左に進める余地があるか
                }, () => {
                    return scrollTab.horizontalNormalizedPosition > 0.05f;              // タブの右矢印を右に進める余地があるか（実際右端まで行くと、負の値になる）
                }, 0.1f);                                                               // 移動速度

                // ModelCategory.CATEGORY_WEAR_ALL と、ModelCategory.CATEGORY_WEAR_WEARING （着用済み）は同時に見ない
                if (allWearingTab != null) {
                    var tabGroup = FindSubCategoryTabGroup ("all");
                    if (tabGroup != null) {
                        tabGroup.groups.RemoveTab (allWearingTab);
                    }
                }

                // Stored only on the first Open; later calls reuse this instance and ignore the
                // itemTableInfo argument.
                this.fashionItemTableInfo = itemTableInfo;
            }
            
            // Runs on every Open, so each opening rebuilds the equipped lists from the current
            // outfits and starts with an empty selection.
            this.fashionItemTableInfo.Initialize (canSendGift);
            
            Open (fashionItemTableInfo, initialTab, initialSubTab, onSelectAction);
        }

        public override void Close() {
            // Null until the first Open, so a Close before any Open skips the clearing and only
            // closes the base.
            if (this.fashionItemTableInfo != null) {
                this.fashionItemTableInfo.Clear();
                this.ItemContainer.Refresh();
            }

            base.Close ();
        }
        
        protected override void OnSelected(TabBaseItemController item) {
            // Expects a TabFashionItemController cell; its owned item id becomes the only
            // selection.
            this.SetSelected (( item as TabFashionItemController ).ownedIdentifiedItemId);
        }

        /// <summary>
        /// Replaces the whole selection with one id and refreshes the cells so their marks update;
        /// the methods below change the selection without refreshing.
        /// </summary>
        public override void SetSelected (long ownedItemId) {
            fashionItemTableInfo.SetSelectedOwnedItemId(ownedItemId);
            this.ItemContainer.Refresh ();
        }

        public override void AddSelected (long ownedItemId) {
            fashionItemTableInfo.AddSelectedOwnedItemId (ownedItemId);
        }

        public override void RemoveSelected (long ownedItemId) {
            fashionItemTableInfo.RemoveSelectedOwnedItemId (ownedItemId);
        }

        public override void ClearSelected () {
            fashionItemTableInfo.ClearSelectedOwnedItemIdList ();
        }
    }
}
