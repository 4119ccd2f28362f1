/*
 * Shows an item that has no use here, with its image, title, name, description and owned count,
 * and offers only a close action. Bound to both the single button and the cover.
 */
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;
using System;
using UnityEngine.UI;


namespace Selririx.Pocoran.Controller
{
    //使い道のないと表示用ポップアップ
    public class ConsumeItemShowPopupController : Controllers.Common.BasePopup
    {
        public Controllers.Common.UIImageItem imgItem;
        public Text txtTitle;
        public Text txtName;
        public Text txtCount;
        public Text txtDescription;

        public void Init(TabConsumeBagItemController item, Action onClosedAction)
        {
            imgItem.LoadDispFromItemMaster(item.itemId);
            txtTitle.text = item.titleText;
            txtName.text = item.master.name;
            txtDescription.text = item.master.description;
            // Flower-bed cells count identified items. Every other cell counts commodity items.
            if (item.isFlowerBed)
            {
                txtCount.text = "所持数：" + OwnedItemManager.Instance.GetIdentifiedItemCount(item.itemId);
            }
            else
            {
                txtCount.text = "所持数：" + OwnedItemManager.Instance.GetCommodityItemCount(item.itemId);
            }

            // A single action is passed, so the one button and the cover both run the same close
            // callback.
            SetAction(new Action[] {onClosedAction});
            SetCoverClickedAction(onClosedAction);

            Open();
        }
    }
}
