/*
 * Fills a confirm popup for an interior item with its image, name, owned count, tag names and
 * diamond value, then opens it. The negative callback is used both as the second action and for
 * clicks on the cover, so dismissing the popup counts as cancelling.
 */
using UnityEngine;
using UnityEngine.UI;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Util;

namespace Selririx.Pocoran.Controller
{
    public class InteriorShopConfirmPopupController : BasePopup
    {
        public InteriorItem info;

        public UIImageItem imgItem;

        public Text txtItemName;
        public Text txtItemCount;
        public Text txtItemColor;
        public Text txtItemType;
        public Text txtItemSeason;
        public Text txtItemSpecial;
        public Text txtItemDiamond;

        public void Init(InteriorItem info, System.Action positive, System.Action negative)
        {
            this.info = info;

            this.imgItem.LoadFromAssetBundle(info.GetBundleId());

            this.txtItemName.text = info.GetName();
            this.txtItemCount.text = "所持数：" + info.GetOwnedItemCount();
            this.txtItemColor.text = "色：" + info.GetColorTagName();
            this.txtItemType.text = "タイプ：" + info.GetItemTypeTagName();
            this.txtItemSeason.text = "季節：" + info.GetSeasonTagName();
            this.txtItemSpecial.text = "特殊：" + info.GetTokusyuTagName();
            this.txtItemDiamond.text = info.GetDiamond().ToString();

            this.SetAction(positive, negative, negative);
            this.SetCoverClickedAction(negative);

            Open();
        }
    }
}
