/*
 * Shows one gacha prize in the outfit-change tabs, choosing its type icon, badges and rarity stars
 * from either the avatar or the territory item model, and marks whether the player already owns
 * it.
 */
using UnityEngine;
using System.Collections.Generic;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Framework;

namespace Selririx.Pocoran.Controller {

    public class TabGachaItemController : TabOutfitChangeItemController {

        public UnityEngine.UI.Image imgOwned;
        public ImageSelector imgType;
        public GameObject objSpecial;
        public GameObject objEvolution;
        public GameObject objLimited;
        public GameObject objExchange;
        public GameObject[] objRarity;

        /// <summary>
        /// Like shop entries, prize entries pass the negated prize item id as their instance id, so
        /// prize 800 gives -800.
        /// </summary>
        public static Dictionary<string, object> CreateDictionary(GachaSeriesCatalog catalog, List<long> equiped) {
            return CreateDictionary(-catalog.prizeItemId, catalog.prizeItemId, equiped);
        }

        protected override void OnInit() {

            base.OnInit();

            // Avatar items use icon 0, or 2 for the face category, and take their limited and
            // exchange badges from the placement.
            if(this.master.IsAvatarItem) {

                var itemModel = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel<ItemModelCategorized>(this.itemId);
                imgType.Set((itemModel.GetCategory() != "face") ? 0 : 2, true);
                objSpecial.SetActive(itemModel.HasSpecialDispType());
                objEvolution.SetActive(false);

                var placement = itemModel.GetPlacement();
                if(placement == null) {
                    this.objLimited.SetActive(false);
                    this.objExchange.SetActive(false);
                } else {
                    this.objLimited.SetActive(placement.IsOtherType);
                    this.objExchange.SetActive(placement.IsTypeExchange);
                }

                for(int i = 0; i < objRarity.Length; ++i) {
                    objRarity[i].SetActive(i < itemModel.GetRarity());
                }
            } else {

                // Territory items use icon 1, show the evolution badge when IsShinkaItem is true,
                // and never show limited or exchange badges.
                var itemModel = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel<ItemModelTerritory>(this.itemId);
                imgType.Set(1, true);
                objSpecial.SetActive(itemModel.HasSpecialDispType());
                objEvolution.SetActive(itemModel.IsShinkaItem());
                objLimited.SetActive(false);
                objExchange.SetActive(false);

                // Stars follow the same rule as above: only the first GetRarity() objects show.
                for(int i = 0; i < objRarity.Length; ++i) {
                    objRarity[i].SetActive(i < itemModel.GetRarity());
                }
            } 
        }

        public override void Refresh() {
            base.Refresh();

            // The owned mark shows when an archive record exists for this item id.
            this.imgOwned.enabled = ApplicationMonoBehaviour<OwnedItemManager>.Instance.GetItemArchive(itemId) != null;
        }
    }
}
