/*
 * Fills one row of the fashion shop confirm list from a FashionItem. It starts an asynchronous
 * image load by bundle ID, then writes the name, the labelled owned count, color, season and
 * special tags, and the diamond price into the text fields. Its delete button reports the row's
 * item to the owner and then destroys the row.
 */
using System;
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Models;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
    public class FashionShopConfirmPopupCellController : UIMonoBehaviour
    {
        public FashionItem info;
        public UIImageItem imgItem;
        public UICommonButton btnDelete;
        public Text txtName;
        public Text txtCount;
        public Text txtColor;
        public Text txtSeason;
        public Text txtSpecial;
        public Text txtDiamond;
        
        private Action<ShopItem> onDeleteAction;

        public void Init(FashionItem info, Action<FashionItem> onDelete, Func<bool> onClickedTerm)
        {
            this.info = info;
            
            // イメージのバンドルIDを設定し非同期処理開始
            imgItem.LoadFromAssetBundle(info.GetBundleId(), false);
            
            // onDelete receives the item given to Init before the row's GameObject is destroyed,
            // and the row is removed even when onDelete is null. onClickedTerm is passed to the
            // button together with the action.
            btnDelete.SetAction(b => {
                onDelete?.Invoke(info);
                Destroy(gameObject);
            }, onClickedTerm);

            txtName.text = info.GetName();
            txtCount.text = "所持数：" + info.GetOwnedItemCount();
            txtColor.text = "色：" + info.GetColorTagName();
            txtSeason.text = "季節：" + info.GetSeasonTagName();
            txtSpecial.text = "特殊：" + info.GetTokusyuTagName();

            txtDiamond.text = info.GetDiamond().ToString();
        }
    }
}
