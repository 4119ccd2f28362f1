/*
 * Asks the player whether to buy a reserved trial roll. It shows the diamond price, one element
 * per prize, and the reservation's expiry time as hours and minutes. Buying runs purchaseCallback,
 * while the other two buttons and tapping the cover all run keepCallback.
 */
using Selririx.Pocoran.Brains;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
    public class GachaTrialPurchaseConfirmPopupController : BasePopup
    {
        [SerializeField]
        public Text purchaseConfirmText;

        [SerializeField]
        public RectTransform getItemListTrans;

        [SerializeField]
        public GachaTrialGetItemElementController getTrialItemPrefab;

        [SerializeField]
        public Text txtReservedTrialRemainedTime;

        public void SetInfo(GachaReservedTrialResultResponse gachaReservedResult, Action purchaseCallback, Action keepCallback)
        {
            var gachaTrialInfo = gachaReservedResult.trialResult;
            purchaseConfirmText.text = string.Format("{0} ダイヤで購入しますか？", gachaTrialInfo.requiredDiamond);

            // アイテム表示を生成・画面に登録
            foreach (var prizeInfo in gachaReservedResult.identifiedPrizeResults)
            {
                var trialGetItemElement = Instantiate(getTrialItemPrefab);
                trialGetItemElement.SetInfo(prizeInfo);
                trialGetItemElement.transform.SetParent(getItemListTrans);
                trialGetItemElement.transform.localScale = Vector3.one;
            }

            // Only the hour and minute of expiredAt are printed, and the message text says the
            // expiry is today.
            this.txtReservedTrialRemainedTime.text = string.Format("期限：本日 {0}まで", gachaTrialInfo.expiredAt.ToString("HH:mm"));

            // The second and third buttons both run keepCallback.
            this.SetAction(new Action[] { purchaseCallback, keepCallback, keepCallback });
            this.SetCoverClickedAction(keepCallback);
            this.Open();
        }
    }
}
