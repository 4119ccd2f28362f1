/*
 * Fills and opens a confirm popup for exchanging one required item for a destination item. It
 * shows the required, owned and in-use counts and picks a reason message. The confirm button is
 * enabled and its material cleared only when enough of the required item is owned and not in use.
 * All three callbacks are wrapped so that a null callback does nothing.
 */
using System;
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
    public class ItemExchangeConfirmPopupController : BasePopup
    {
        public UIImageItem availableItemImage; // 交換して入手できるアイテムを表した画像
        public Text availableItemName; // 交換して入手できるアイテムの名前

        public Text requirementItemName; // 交換に必要なアイテムの名前
        public UIImageItem requirementItemImage; // 交換に必要なアイテムを表した画像

        public Text requirementItemRequiredCount; // 交換に必要なアイテムの数
        public Text requirementItemPossessionCount; // 所持しているアイテムの数
        public Text requirementItemUsedCount; // ぽこりんたちが利用しているアイテムの数

        public Text txtReason; // 交換できない理由

        public void Init(ItemExchangeSeriesCatalog catalog, System.Action positive, System.Action move, System.Action negative)
        {
            var availableItem = ServerMasterManager.Instance.GetItemModel(catalog.destItemId);
            availableItemImage.LoadDispFromItemMaster(availableItem);
            availableItemName.text = availableItem.GetItemName();

            var requirementItem = catalog.requirement.requiredItems[0]; // 第一弾は必ず requiredItems は 1 つしかない
            requirementItemName.text = requirementItem.GetName();
            requirementItemImage.LoadDispFromItemMaster(requirementItem.itemId);

            // The quantity is cast to int for the comparisons, while the label shows the quantity
            // itself.
            var requiredCount = (int)requirementItem.quantity;
            var possessionCount = OwnedItemManager.Instance.GetIdentifiedItemCount(requirementItem.itemId);
            // In-use items are those owned but not unused; for example, 5 owned with 2 unused
            // gives 3 in use.
            var usedCount = possessionCount - OwnedItemManager.Instance.GetUnusedIdentifiedItemsCount(requirementItem.itemId);

            requirementItemRequiredCount.text = requirementItem.quantity.ToString("00");
            requirementItemPossessionCount.text = possessionCount.ToString("00");
            requirementItemUsedCount.text = usedCount.ToString("00");

            // Owning too few is reported before having too few unused; with 5 owned, 2 unused and
            // 3 required, the second message is shown.
            if (possessionCount < requiredCount)
                txtReason.text = "交換に必要なアイテムの数が足りません";
            else if (OwnedItemManager.Instance.GetUnusedIdentifiedItemsCount(requirementItem.itemId) < requiredCount)
                txtReason.text = "使用中のアイテムは交換に利用できません";
            else
            {
                txtReason.text = string.Empty;
                // 物々交換が選択可能
                buttons[0].enabled = true;
                buttons[0].image.material = null;
            }

            Action onPositive = () =>
            {
                if (positive != null)
                {
                    positive();
                }
            };
            Action onMove = () =>
            {
                if (move != null)
                {
                    move();
                }
            };
            Action onNegative = () =>
            {
                if (negative != null)
                {
                    negative();
                }
            };

            // The move callback goes into the middle slot of SetAction, and clicks on the cover
            // act like the negative action.
            SetAction(onPositive, onMove, onNegative);
            SetCoverClickedAction(onNegative);
            Open();
        }
    }
}
