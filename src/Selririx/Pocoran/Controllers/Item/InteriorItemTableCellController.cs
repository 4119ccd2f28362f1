/*
 * Interior item cell and its table info for the gift screen. InteriorItemTableInfo collects the
 * owned ids placed in rooms and passes an editable selection to the base. It lists gifts always,
 * and other items only when gifting is allowed, the item is not placed, and the item or the first
 * stage of its evolution tree came from gacha or exchange. The cell counts how many of its owned
 * ids are arranged to set its pack state and equipped mark and to pick the next selectable id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers.Item;

namespace Selririx.Pocoran.Controllers.Item  {


    public class InteriorItemTableCellController : TabInteriorItemController {
        public Image imgEquiped;

        /// <summary>
        /// Always false for this cell, whatever its ids.
        /// </summary>
        public override bool IsAllArranged () {
            return false;
        }

        public override void Refresh () {
            base.Refresh ();
            // After the base redraw, the equipped mark follows the base IsArranged result.
            imgEquiped.enabled = IsArranged ();
        }

        protected override void UpdateItemState () {
            // With three owned ids of which one is arranged, count is 1, the pack state gets 2 and
            // the mark is shown.
            var count = GetCurrentSelectedCount ();
            UpdatePackState (ownedIdentifiedItemIds.Count - count);
            imgEquiped.enabled = count > 0;
        }

        public int GetCurrentSelectedCount () {
            var count = 0;
            foreach (var ownedIdentifiedId in ownedIdentifiedItemIds) {
                if (arranged.Contains (ownedIdentifiedId))
                    count++;
            }
            return count;
        }

        /// <summary>
        /// Returns the first owned id that is not arranged, or 0 when every id is arranged or the
        /// cell has none.
        /// </summary>
        public override long GetSelectableItem () {
            foreach (var ownedIdentifiedId in ownedIdentifiedItemIds) {
                if (!arranged.Contains (ownedIdentifiedId))
                    return ownedIdentifiedId;
            }
            return 0;
        }

        public class InteriorItemTableInfo :TabInteriorItemControllerInfo {
            private List<long> selectedOwnedItemId;
            protected List<long> arranged;
            private bool canSendGift;
            
            public void Initialize(bool canSendGift) {
                var rooms = ApplicationMonoBehaviour<UserDataManager>.Instance.GetRoom();
                this.canSendGift = canSendGift;
            
                this.arranged = new List<long>();
            
                // Each room entry adds its owned item id; the list is sorted so that CanDisplay
                // can use BinarySearch.
                foreach( UserRoom room in rooms ) {
                    this.arranged.Add( room.ownedIdentifiedItemId );
                }
                this.arranged.Sort();

                this.selectedOwnedItemId = new List<long> ();
            
                // The selection list itself goes to the base, so the selection methods below
                // change what the base received.
                base.Initialize(this.selectedOwnedItemId);
            }

            public override void Initialize(List<long> arranged) {
                // Blocks the list form; callers must use Initialize(bool).
                throw new NotImplementedException ("use Initialize (List<long> present)");
            }
            
            public void SetSelectedOwnedItemId(long ownedItemId) {
                this.selectedOwnedItemId.Clear ();
                this.selectedOwnedItemId.Add (ownedItemId);
            }

            public void AddSelectedOwnedItemId(long ownedItemId) {
                this.selectedOwnedItemId.Add (ownedItemId);
            }

            public void RemoveSelectedOwnedItemId(long ownedItemId) {
                if (this.IsSelected (ownedItemId))
                    this.selectedOwnedItemId.Remove (ownedItemId);
            }

            public void ClearSelectedOwnedItemIdList() {
                this.selectedOwnedItemId.Clear ();
            }

            public bool IsSelected(long ownedItemId) {
                return this.selectedOwnedItemId.Contains (ownedItemId);
            }


            /// <summary>
            /// Follows the evolution tree to its first stage and returns that stage's placement. An
            /// id that is not a territory item gives null, and an item with no tree, or one that is
            /// stage 0 itself, gives its own placement. For stages [301, 303, 305], id 305 recurses
            /// with 301, which is stage 0, so 301's placement is returned.
            /// </summary>
            private PlacementModel FindRootPlacementModel(long itemId) {
                var item = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel(itemId) as ItemModelTerritory;
                if (item == null) {
                    return null;
                }
            
                var evolutionTree = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetEvolutionTree (itemId);
                if(evolutionTree == null || evolutionTree.itemEvolutionStage[0] == itemId) {
                    return item.GetPlacement();
                } 
            
                return FindRootPlacementModel (evolutionTree.itemEvolutionStage [0]);
            }
            
            /// <summary>
            /// True only for a non-null placement of gacha or exchange type.
            /// </summary>
            private bool CheckCanDisplay(PlacementModel placement) {
                if (placement == null || !placement.IsTypeGacha && !placement.IsTypeExchange) {
                    return false;
                }
                
                return true;
            }

            protected override bool CanDisplay(OwnedInteriorItem item) {
                // ギフトの場合は、想い出などの条件に関係なく常に表示する
                if(item.IsGift == true) {
                    return true;
                }
                
                // 自身がプクジジョを着用している場合、せがむことはできない
                if (!canSendGift) {
                    return false;
                }

                // すでに配置済みならfalse
                if (0 <= arranged.BinarySearch( item.id )) {
                    return false;
                }
            
                // The item's own placement is tried first. If it fails, the root stage's placement
                // decides, so an evolved item is listed when its first stage came from gacha or
                // exchange.
                ItemModelCategorized master = item.GetMaster ();
                if (CheckCanDisplay (master.GetPlacement())) {
                    return true;
                }


                if (CheckCanDisplay (FindRootPlacementModel (item.itemId))) {
                    return true;
                }

                return false;
            }

            protected override bool CanPack(OwnedInteriorItem item) {
                // Gifts are listed but never packed.
                return !item.IsGift;
            }
        }
    }
}
