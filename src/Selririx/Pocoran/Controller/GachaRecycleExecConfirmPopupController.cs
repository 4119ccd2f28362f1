/*
 * Fills and opens the popup that asks the player to confirm recycling two items. SetInfo shows
 * each model's image and sets its special, limit, exchange and present badges from the item master
 * and the model's placement data. It then registers the OK and close callbacks and opens the
 * popup.
 */
using System;
using Selririx.Pocoran.Controllers.Common;
using UnityEngine.UI;
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Data;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Model.Gift;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using System.Collections.Generic;

namespace Selririx.Pocoran.Controller
{
    public class GachaRecycleExecConfirmPopupController : BasePopup
    {
        /// <summary>
        /// The five lists run in parallel: index 0 holds the first item's nodes and index 1 the
        /// second's, so each list needs at least two entries.
        /// </summary>
        [SerializeField] private List<UIImageItem> itemImageList;
        [SerializeField]
        private List<GameObject> icSpecialNodeList;
        [SerializeField]
        private List<GameObject> icLimitNodeList;
        [SerializeField]
        private List<GameObject> icExchangeNodeList;
        [SerializeField]
        private List<GameObject> icPresentNodeList;

        public void SetInfo(Action okCallback, Action closeCallback, GiftItemModel firstModel, GiftItemModel secondModel)
        {
            List<GiftItemModel> dispItemModelList = new List<GiftItemModel>();
            dispItemModelList.Add(firstModel);
            dispItemModelList.Add(secondModel);

            for (int i = 0; i < dispItemModelList.Count; i++)
            {
                var mItem = dispItemModelList[i];
                var giftItem = mItem.Item;

                itemImageList[i].LoadDispFromItemMaster(giftItem);

                var itemCategorizeModel = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel<ItemModelCategorized>(giftItem.id);

                // Looked up by the gift item's id in the categorised item master.
                var hasSpecialDispType = itemCategorizeModel.HasSpecialDispType();

                icSpecialNodeList[i].SetActive(hasSpecialDispType);

                // Without placement data, the limit badge shows and the exchange badge hides;
                // otherwise both follow the placement's type flags.
                if (mItem.Placement == null)
                {
                    icLimitNodeList[i].SetActive(true);
                    icExchangeNodeList[i].SetActive(false);
                }
                else
                {
                    icLimitNodeList[i].SetActive(mItem.Placement.IsOtherType);
                    icExchangeNodeList[i].SetActive(mItem.Placement.IsTypeExchange);
                }

                icPresentNodeList[i].SetActive(mItem.IsGiftRecieved);
            }

            SetAction(okCallback);
            // Tapping the cover runs closeCallback, while okCallback is the only action passed to
            // SetAction.
            SetCoverClickedAction(closeCallback);

            Open();
        }
    }
}
