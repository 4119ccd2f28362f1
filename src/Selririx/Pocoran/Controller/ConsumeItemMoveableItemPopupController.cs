/*
 * Shows a popup with an item's image, title, name and owned count, and asks whether to go to a
 * place where the item can be obtained. The positive and negative callbacks are bound to the two
 * buttons in that order, and the negative one also runs when the cover is tapped. One Init
 * overload takes a bag cell whose master is already resolved. The other looks the item up by id in
 * ServerMasterManager and also tags the positive button for navigation. Flower items show both the
 * flower count and the count of their paired seed item.
 */
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using System;
using UnityEngine.UI;


namespace Selririx.Pocoran.Controller
{
    public class ConsumeItemMoveableItemPopupController : Controllers.Common.BasePopup
    {
        public Controllers.Common.UIImageItem imgItem;
        public Text txtTitle;
        public Text txtName;
        public Text txtCount;
        public Text txtBottom;

        /// <summary>
        /// Reads the id, title and master already held by the bag cell, and tells flowers apart by
        /// GetItemKind.
        /// </summary>
        public void Init(TabConsumeBagItemController item,Action positive,Action negative,bool interactable)
        {
            imgItem.LoadDispFromItemMaster(item.itemId);
            txtTitle.text = item.titleText;
            txtName.text = item.master.name;
            if (item.master.GetItemKind() != ItemModel.ItemKind.Flower)
            {
                txtCount.text = "所持数："+OwnedItemManager.Instance.GetCommodityItemCount(item.itemId);
                txtBottom.text = "この食べ物が獲得できる\n広場にいきますか？";
            }
            else
            {
                // Flower masters are expected to be ItemModelPair, so the seed count can be read
                // through the pair's item id.
                var pair = item.master as ItemModelPair;
                txtCount.text = string.Format("所持数\n花：{0}\n種：{1}",OwnedItemManager.Instance.GetCommodityItemCount(item.itemId),OwnedItemManager.Instance.GetCommodityItemCount(pair.GetPairItemId()));
                txtBottom.text = "このお花の種が獲得できる\n広場にいきますか？";
            }
            // Only the first, positive, button gets the interactable flag, so the negative choice
            // always stays usable.
            buttons[0].interactable = interactable;
            SetAction(new Action[]{positive,negative});
            // Tapping outside the popup counts as the negative choice.
            SetCoverClickedAction(negative);
            Open();
        }

        public void Init(long itemId, Action positive,Action negative,bool interactable)
        {

            var consumeItemContainer = ServerMasterManager.Instance.GetItemModel(itemId);
            imgItem.LoadDispFromItemMaster(itemId);
            txtTitle.text = consumeItemContainer.GetKindText();
            txtName.text = consumeItemContainer.GetItemName();
            if (!consumeItemContainer.IsFlowerItem)
            {
                txtCount.text = "所持数："+OwnedItemManager.Instance.GetCommodityItemCount(itemId);
                // Athletics and gardening items offer a move to the shop instead of a square.
                if (consumeItemContainer.IsAthleticsItem || consumeItemContainer.IsGardeningItem)
                {
                    txtBottom.text = "ショップへ移動しますか？";
                }
                else
                {
                    txtBottom.text = "この食べ物が獲得できる\n広場にいきますか？";
                }
            }
            else
            {
                var pair = consumeItemContainer as ItemModelPair;
                var pairId = pair.pairItemId;
                txtCount.text = string.Format("所持数\n花：{0}\n種：{1}", OwnedItemManager.Instance.GetCommodityItemCount(itemId), OwnedItemManager.Instance.GetCommodityItemCount(pairId));
                txtBottom.text = "このお花の種が獲得できる\n広場にいきますか？";
            }
			
            buttons[0].interactable = interactable;

            // The navigation target id is built from the item id, for example item 1203 gives
            // "item_1203".
            var navi = buttons[0].gameObject.AddComponent<NaviComponent>();
            navi.SetTargetId("item_" + itemId);

            SetAction(new Action[]{positive,negative});
            SetCoverClickedAction(negative);

            Open();
        }
    }
}
