/*
 * Represents one slot of the donation grid and switches between an item view and a blank view.
 * Init stores the item, loads its icon from the item master and shows its quantity. InitNonButton
 * hides the item view and shows the blank image.
 */
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controllers
{
    public class DonatePopupButton : UIMonoBehaviour
    {
        public GameObject donateButton;
        public Image imgBlank;
        public UIImageItem imgDonate;
        public Text countText;

        /// <summary>
        /// DonatePopup's drop handler reads this field to learn which item was dropped.
        /// InitNonButton does not clear it.
        /// </summary>
        [HideInInspector]
        public DonationItem donationItem;

        public void Init(DonationItem donationItem)
        {
            this.donationItem = donationItem;

            // ボタン表示をアイテム表示に切り替え
            donateButton.SetActive(true);
            imgBlank.gameObject.SetActive(false);

            ItemModelAvailable itemModel = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel<ItemModelAvailable>(donationItem.itemId);
            imgDonate.LoadFromItemMaster(itemModel);
            imgDonate.transform.localScale = Vector3.one;
            countText.text = donationItem.quantity.ToString();
        }

        public void InitNonButton()
        {
            // ボタン表示を空欄表示に切り替え
            donateButton.SetActive(false);
            imgBlank.gameObject.SetActive(true);
        }
    }
}
