/*
 * Popup shown after trial roll results are bought. SetInfo creates one element per prize, then
 * picks the retry buttons in the time callback from the player's ticket counts. The series
 * requirement can veto those ticket buttons, and the layout grows with the number of buttons. It
 * then advances the optional roll-condition quest by three and shows either the reward message or
 * the remaining count. Finally it wires the callbacks and opens the popup.
 */
using Selririx.Framework;
using Selririx.Pocoran.Brains;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Selririx.Pocoran.Manager;

namespace Selririx.Pocoran.Controller
{
    public class GachaTrialPurchaseCompletePopupController : BasePopup
    {
        [SerializeField]
        public RectTransform getItemListTrans;

        [SerializeField]
        public GachaTrialGetItemElementController getTrialItemPrefab;

        [SerializeField]
        public RectTransform backgroundTrans;

        [SerializeField]
        public RectTransform contents;

        [SerializeField]
        public Text gachaRollConditionTxt;

        [SerializeField]
        public RectTransform gachaRollConditionBalloonTrans;

        [SerializeField]
        public RectTransform purchaseCompleteTextTrans;

        [SerializeField]
        public RectTransform buttonsTrans;

        [SerializeField]
        public GameObject objTicket;

        [SerializeField]
        public GameObject objNonDuplicateTicket;

        [SerializeField]
        public RectTransform objClose;

        public void SetInfo(GachaSeries gachaSeries, List<GachaIdentifiedPrizeResult> identifiedPrizeResults, Action<GachaRollType> continueRollCallback, Action cancel, QuestModel gachaRollConditionQuestModel)
        {
            // アイテム表示を生成・画面に登録
            foreach (var prizeInfo in identifiedPrizeResults)
            {
                var trialGetItemElement =Instantiate(getTrialItemPrefab);
                trialGetItemElement.SetInfo(prizeInfo);
                trialGetItemElement.transform.SetParent(getItemListTrans);
                // SetParent keeps the world transform by default, so the local scale is reset to 1
                // after the element is reparented.
                trialGetItemElement.transform.localScale = Vector3.one;
            }

            // チケットボタンをデフォルトで非表示
            this.objTicket.gameObject.SetActive(false);
            this.objNonDuplicateTicket.gameObject.SetActive(false);

            ApplicationMonoBehaviour<DateTimeManager>.Instance.GetTime(now =>
            {
                // Here ticket buttons depend on whether the player owns a usable ticket at that
                // time, rather than on the series flags used by the single-result popup.
                bool isCommonTicketEnable = ApplicationMonoBehaviour<UserDataManager>.Instance.GetCommonTicketCount(now) > 0;
                bool isNonDuplicateTicketEnable = ApplicationMonoBehaviour<UserDataManager>.Instance.GetNonDuplicateTicketCount(now) > 0;
                // layout counts the visible buttons, starting with 1 for the diamond button. Only
                // counts of 2 and 3 change positions.
                var layout = 1; // デフォルト

                // チケットが使えるかどうかの判定
                if (gachaSeries.requirement != null && gachaSeries.requirement.requiredItems != null)
                {
                    // 必要なチケットを決める
                    var isNecessaryTicket = false;

                    for (var i = 0; i < gachaSeries.requirement.requiredItems.Count; i++)
                    {
                        if (gachaSeries.requirement.requiredItems[i].IsTicketItem())
                        {
                            isNecessaryTicket = true;
                            break;
                        }
                    }

                    // チケット指定がなければ使えるチケットはない
                    if (!isNecessaryTicket)
                    {
                        // チケット回避
                        isCommonTicketEnable = isNonDuplicateTicketEnable = false;
                    }

                }

                // ボタン付与
                if (isCommonTicketEnable)
                {
                    this.objTicket.gameObject.SetActive(true);
                    layout++;
                }

                if (isNonDuplicateTicketEnable)
                {
                    this.objNonDuplicateTicket.gameObject.SetActive(true);
                    layout++;
                }

                // The two layouts pass different offsets, and each offset is added to the current
                // value. With three buttons, for example, the background moves up 17 and grows by
                // 274.
                switch (layout)
                {
                    case 2:
                        SetLayout(49, 118, 70, -59, 118);
                        break;
                    case 3:
                        SetLayout(17, 274, 154, -49, 140);
                        break;
                }

            });

            // ピース系
            var targetObj = gachaRollConditionTxt.transform.parent.gameObject;
            targetObj.SetActive(false);
            var tmpQuest = gachaRollConditionQuestModel;
            if (tmpQuest != null)
            {
                targetObj.SetActive(true);

                // Clear is judged before the increase. With current 8 and amount 10, 8 + 3 = 11 is
                // at least 10, so the reward text shows. With current 5, 8 is less than 10, so the
                // remaining count shows, read after the increase.
                var isBeforeClear = (tmpQuest.current + 3) >= tmpQuest.amount;

                tmpQuest.IncreaseCurrent(3);

                if (isBeforeClear)
                {
                    var oldSize = gachaRollConditionBalloonTrans.sizeDelta;
                    gachaRollConditionBalloonTrans.sizeDelta = new Vector2(570, oldSize.y);
                    gachaRollConditionTxt.text = "ピース交換券を獲得しました！";
                }
                else
                {
                    gachaRollConditionTxt.text = string.Format("あと{0}回で イベントのピース交換券がもらえます", tmpQuest.GetRest());
                }
            }

            // The action order is Diamond, NormalTicket, NonDuplicateTicket, then cancel. Tapping
            // the cover cancels.
            this.SetAction(new Action[] { () => { continueRollCallback(GachaRollType.Diamond); }, () => { continueRollCallback(GachaRollType.NormalTicket); },  () => { continueRollCallback(GachaRollType.NonDuplicateTicket); }, cancel });
            this.SetCoverClickedAction(cancel);
            this.Open();
        }

        /// <summary>
        /// Each argument is added to the current local Y position or height, and local Z is set to
        /// 0. Calling this again moves everything again.
        /// </summary>
        private void SetLayout(float bgPosY, float bgSizeY, float contentPosY, float buttonPosY, float closePosY)
        {
            var oldBgPos = backgroundTrans.localPosition;
            backgroundTrans.localPosition = new Vector3(oldBgPos.x, oldBgPos.y + bgPosY);

            backgroundTrans.sizeDelta = new Vector2(backgroundTrans.sizeDelta.x, backgroundTrans.sizeDelta.y + bgSizeY);

            var oldContentsPos = contents.localPosition;
            contents.localPosition = new Vector3(oldContentsPos.x, oldContentsPos.y + contentPosY);


            var oldButtonPos = buttonsTrans.localPosition;
            buttonsTrans.localPosition = new Vector3(oldButtonPos.x, oldButtonPos.y + buttonPosY);


            var oldClosePos = objClose.localPosition;
            objClose.localPosition = new Vector3(oldClosePos.x, oldClosePos.y + closePosY);
        }
    }
}
