/*
 * Filter and selection state for the fashion gift table. Initialize(bool) gathers the sorted ids
 * worn by the first outfit and by the other outfits, starts an empty selection and gives that
 * selection to the base as its first list. CanDisplay lists gifts always. Other items are listed
 * only when gifting is allowed, the item is worn by no outfit and its source is gacha or exchange,
 * and the base check must also pass. The selection methods edit the same list the base received.
 */
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;

using System;
using System.Collections.Generic;

using UnityEngine;

namespace Selririx.Pocoran.Controllers.Item {
    public class FashionItemTableInfo : TabFashionItemController.TabFashionItemControllerInfo {

        protected List<long> equiped;
        protected List<long> otherEquiped;

        private List<long> selectedOwnedItemId;
        private bool       canSendGift;

        public void Initialize(bool canSendGift) {
            this.canSendGift = canSendGift;

            this.equiped = new List<long> ();
            this.otherEquiped = new List<long> ();
            this.selectedOwnedItemId = new List<long> ();
            
            // Only the first outfit goes to equiped; index is raised once, so every later outfit
            // goes to otherEquiped.
            var index = 0;
            ApplicationMonoBehaviour<UserDataManager>.Instance.GetOutfit().ForEach (outfit => {
                // 一人目は青、それ以外は赤で表示する
                if (index == 0) {
                    this.equiped.AddRange (outfit.GetEquipedIdentifiedId ());
                    index++;
                }
                else {
                    this.otherEquiped.AddRange (outfit.GetEquipedIdentifiedId ());
                }
            });

            // CanDisplay looks ids up with BinarySearch, which needs ascending order.
            this.equiped.Sort ();
            this.otherEquiped.Sort ();
            
            // The base receives this same selection list object as its first argument and an empty
            // list as its second.
            base.Initialize (this.selectedOwnedItemId, new List<long> ());
        }

        public override void Initialize(List<long> equiped, List<long> otherEquiped) {
            // Blocks the two-list form; callers must use Initialize(bool).
            throw new NotImplementedException ("use Initialize (List<long> present)");
        }

        /// <summary>
        /// Leaves exactly one selected id.
        /// </summary>
        public void SetSelectedOwnedItemId(long ownedItemId) {
            this.selectedOwnedItemId.Clear ();
            this.selectedOwnedItemId.Add (ownedItemId);
        }

        public void AddSelectedOwnedItemId(long ownedItemId) {
            // Duplicates are not checked, so an id can appear twice; each
            // RemoveSelectedOwnedItemId call removes only one occurrence.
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
        
        protected override bool CanDisplay(OwnedFashionItem item) {
            // ギフトの場合は、想い出などの条件に関係なく常に表示する
            if(item.IsGift == true) {
                return true;
            }
            
            // 自身がプクジジョを着用している場合、せがむことはできない
            if (!this.canSendGift) {
                return false;
            }

            // すでに着用済みならfalse
            if (0 <= this.equiped.BinarySearch (item.id)) {
                return false;
            }

            // 他のプレイヤーがすでに着用済みならfalse
            if (0 <= this.otherEquiped.BinarySearch (item.id)) {
                return false;
            }
            
            ItemModelCategorized master = item.GetMaster ();            
            PlacementModel placement = master != null ? master.GetPlacement () : null;
            
            // マスタが見つからない、もしくはガチャ、おみやげ以外の獲得手段（レア度2の初期ウェアやガチャ演出映像でもらったギフト、ゲームシーンで提供されるもの）ならfalse
            if (placement == null || !placement.IsTypeGacha && !placement.IsTypeExchange) {
                return false;
            }
                
            return base.CanDisplay (item);
        }

        protected override bool CanPack(OwnedFashionItem item) {
            // Gifts are listed but never packed.
            return !item.IsGift;
        }
    }
}
