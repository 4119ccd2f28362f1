/*
 * Fills a popup for one bonus. A diamond or candy bonus shows its icon and amount, and any other
 * bonus is looked up in the server item master to load its image and name. The same close action
 * is then wired to the buttons and the cover, and the popup opens.
 */
using System;
using Selririx.Pocoran.Managers;
using UnityEngine;
using UnityEngine.UI;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Controller
{

    public class BonusItemPopupController : BasePopup
    {

        public Text txtName;

        public Image imgDiamond;
        public Image imgCandy;

        public UIImageItem imgItem;

        public void SetInfo(BonusItem info, Action onClosedAction)
        {
            // All three icons start disabled, so only the matching one shows even when the popup
            // is reused.
            imgDiamond.enabled = false;
            imgCandy.enabled = false;
            imgItem.spriteImage.enabled = false;

            if (info.IsDiamond)
            {
                imgDiamond.enabled = true;
                txtName.text = info.point + "ダイヤ";
            }
            else if (info.IsCandy)
            {
                imgCandy.enabled = true;
                txtName.text = info.point + "キャンディ";
            }
            else
            {
                var model = ServerMasterManager.Instance.GetItemModel(info.itemId);
                imgItem.LoadLoginBonusDispFromItemMaster(model);
                var itemName = model.GetItemName() + info.point;
                // Tickets are counted with 枚 and other items with 個; for example, an item with
                // point 3 reads as its name followed by 3個.
                if (model.GetItemKind() != ItemModel.ItemKind.Ticket)
                {
                    itemName += "個";
                }
                else
                {
                    itemName += "枚";
                }
                txtName.text = itemName;
            }

            SetAction(onClosedAction, onClosedAction);
            SetCoverClickedAction(onClosedAction);

            Open();
        }
    }
}
