/*
 * Gift-screen table of interior items, built like the fashion table but backed by
 * InteriorItemTableInfo, whose filter hides items already placed in a room. The first Open removes
 * the not-yet-placed tab from the all-items group and stores the info. Every Open reinitializes
 * the info and passes it to the base table.
 */
using System;
using UnityEngine;
using Selririx.Pocoran.Controllers.Item;

namespace Selririx.Pocoran.Controller.Gift {
    public class InteriorItemTableController : ItemTableController {
        public void Open<T>(bool canSendGift, string initialTab, string initialSubTab, Func<T, bool> onSelectAction, InteriorItemTableCellController.InteriorItemTableInfo tableInfo) where T : TabBaseItemController {
            if (!IsInitialized) {
                if (allArrangedTab != null) {
                    var tabGroup = FindSubCategoryTabGroup ("all");
                    if (tabGroup != null) {
                        tabGroup.groups.RemoveTab (allArrangedTab);
                    }
                }

                // Kept from the first Open only; the argument is ignored on later calls.
                this.itemTableInfo = tableInfo;
            }
            
            itemTableInfo.Initialize (canSendGift);
            
            Open (itemTableInfo, initialTab, initialSubTab, onSelectAction);
        }

        public override void Close() {
            // Empties the info's state and redraws the cells before the base close runs.
            this.itemTableInfo.Clear();
            this.ItemContainer.Refresh();

            base.Close ();
        }

        protected override void OnSelected(TabBaseItemController item) {
            // Selects the cell's unused owned id, replacing any earlier selection.
            this.SetSelected( ( item as TabInteriorItemController ).GetUnusedOwnedIdentifiedId() );
        }

        public override void SetSelected(long ownedItemId) {
            this.itemTableInfo.SetSelectedOwnedItemId (ownedItemId);
            this.ItemContainer.Refresh ();
        }

        public override void AddSelected(long ownedItemId) {
            this.itemTableInfo.AddSelectedOwnedItemId (ownedItemId);
        }

        public override void RemoveSelected(long ownedItemId) {
            this.itemTableInfo.RemoveSelectedOwnedItemId (ownedItemId);
        }

        public override void ClearSelected() {
            this.itemTableInfo.ClearSelectedOwnedItemIdList ();
        }

        private InteriorItemTableCellController.InteriorItemTableInfo  itemTableInfo;
        
        [SerializeField]
        private  TabBaseCellController       allArrangedTab; // 「すべて」タブから「まだ配置していない」を抜く
    }
}
