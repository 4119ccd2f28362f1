/*
 * Shows the result of a single gacha roll as a popup and offers to roll again. SetInfo fills in
 * the prize's badge, name, icon, rarity background and stars, then decides which retry buttons
 * appear. That decision runs inside the DateTimeManager time callback, which widens the layout
 * through SetThreeButtonLayout when all three buttons show. It also writes the colour-exchange
 * progress message and advances the optional roll-condition quest before wiring callbacks and
 * calling Open. SetInfo adds offsets to the scene's current positions and sizes, so it expects a
 * freshly created popup.
 */
using Selririx.Framework;
using Selririx.Pocoran.Brains;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
    // 抽選結果の表示・ダイヤ抽選のリトライダイアログ
    public class GachaResultPopupController : BasePopup
    {
        [SerializeField]
        public UIImageItem item;

        [SerializeField]
        public Image imgGet;

        [SerializeField]
        public Image imgBackground;

        [SerializeField]
        public GameObject contents;

        [SerializeField]
        public List<Image> imgStars;

        [SerializeField]
        public Text txtName;

        [SerializeField]
        public Text gachaRollConditionTxt;

        [SerializeField]
        public RectTransform gachaRollConditionBalloonTrans;

        [SerializeField]
        public Text exchangeText;

        [SerializeField]
        public Sprite[] backgrounds;

        [SerializeField]
        public Sprite[] Gets;

        [SerializeField]
        public GameObject objButtons;

        [SerializeField]
        public GameObject objTicket;

        [SerializeField]
        public GameObject objNonDuplicateTicket;

        [SerializeField]
        public GameObject objClose;

        public void SetInfo(GachaSeries series, GachaIdentifiedPrizeResult prizeResult, Action<GachaRollType> retry, Action close, QuestModel gachaRollConditionQuestModel)
        {
            // 獲得したアイテムに応じた表示
            if (prizeResult.isNew)
            {
                // Gets[1] is the badge for a prize marked new and Gets[0] the badge for a
                // duplicate, so Gets needs at least two sprites.
                this.imgGet.sprite = this.Gets[1];
            }
            else
            {
                this.imgGet.sprite = this.Gets[0];
            }

            // 獲得アイテム情報
            var itemInfo = ServerMasterManager.Instance.GetItemModel<ItemModel>(prizeResult.itemId);
            this.txtName.text = itemInfo.name;
            // The same item model drives both the name text and the icon.
            this.item.LoadFromItemMaster(itemInfo);

            int rarityIndex = (int)prizeResult.rarity;

            // 背景を取得したアイテムに応じて設定
            int rarityToBGIndex = rarityIndex - 1;
            // Rarity 1 maps to backgrounds[0]. Any rarity outside the array, including 0, falls
            // back to the last sprite. For example, with four sprites, rarity 5 gives index 4,
            // which is out of range, so backgrounds[3] is used.
            if (rarityToBGIndex >= 0 && rarityToBGIndex < backgrounds.Length)
            {
                imgBackground.sprite = backgrounds[rarityToBGIndex];
            }
            else
            {
                imgBackground.sprite = backgrounds[backgrounds.Length - 1];
            }

            // 星を取得したアイテムに応じて表示
            for (int i = 0; i < rarityIndex; i++)
            {
                // This turns on one star per rarity level, capped at the number of star images.
                // Stars are only switched on here, never off.
                if (i < imgStars.Count)
                {
                    imgStars[i].gameObject.SetActive(true);
                }
            }


            // チケットボタンをデフォルトで非表示
            this.objTicket.gameObject.SetActive(false);
            // Both ticket buttons start hidden and are only turned on later inside the time
            // callback.
            this.objNonDuplicateTicket.gameObject.SetActive(false);

            // チュートリアル経験済みかどうか
            var isExperiencedTutorial = PlayerPrefs.HasKey(GachaDetailBrain.tutorialKey);

            // すでにチュートリアル経験済みであればダイヤボタンを表示しない
            if (isExperiencedTutorial)
            {
                // buttons is the inherited popup button array. Only the first button whose name
                // contains "Diamond" is hidden, and only after the tutorial key exists in
                // PlayerPrefs.
                for (int i = 0; i < buttons.Length; i++)
                {
                    if (buttons[i].name.Contains("Diamond"))
                    {
                        buttons[i].gameObject.SetActive(false);
                        break;
                    }
                }
            }

            // Button visibility and layout are decided inside this callback, using the time it
            // supplies for the series ticket checks.
            ApplicationMonoBehaviour<DateTimeManager>.Instance.GetTime(now =>
            {
                // ボタン表示分岐
                bool isCommonTicketEnable = series.IsCommonTicketEnable(now);
                bool isNonDuplicateTicketEnable = series.IsNonDuplicateTicketEnable(now);

                // チケットが使えるかどうかの判定
                if (series.requirement != null && series.requirement.requiredItems != null)
                {

                    // 必要なチケットを決める
                    var isNecessaryTicket = false;

                    // The series flags are vetoed only when a requirement list exists and contains
                    // no ticket item. A null requirement or list leaves the flags as the series
                    // reported them.
                    for (var i = 0; i < series.requirement.requiredItems.Count; i++)
                    {
                        if (series.requirement.requiredItems[i].IsTicketItem())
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


                // ボタン表示
                var buttonNums = 1; // ダイヤは初期表示
                // buttonNums starts at 1 for the diamond button and gains one for each ticket
                // button shown. Only a count of 3 changes the layout, so two buttons keep the
                // default layout.
                if (isCommonTicketEnable)
                {
                    this.objTicket.gameObject.SetActive(true);
                    buttonNums++;
                }

                if (isNonDuplicateTicketEnable)
                {
                    this.objNonDuplicateTicket.gameObject.SetActive(true);
                    buttonNums++;
                }

                // ボタン３つ配置を調整
                if (buttonNums == 3)
                {
                    // ３つ配置
                    SetThreeButtonLayout();
                }
            });

            // 色交換のメッセージ
            const string exchangeFormat = "あと{0}個で色交換が可能になります。";
            // rest is the number of copies still needed, and isExchangeTarget records whether the
            // prize appears in any exchange catalog for this series.
            var rest = 0L;
            var isExchangeTarget = false;

            // 色交換の注意喚起
            var exchangeCatalogList = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemExchangeSeriesCatalog(series.seriesId);

            // Only the first catalog whose required item is the prize counts, because of the break
            // below.
            foreach (var exchangeCatalog in exchangeCatalogList)
            {
                // Owned copies are counted only for avatar and interior kinds. For any other kind
                // the count stays 0, so rest equals the full required quantity.
                int nowHaveNum = 0; // 色交換対象物を何個所持しているのか

                // 色交換対象物かどうか
                if (prizeResult.itemId == exchangeCatalog.GetReuqiredItemId())
                {

                    // ファッション
                    if (exchangeCatalog.GetItemKind() == ItemModel.ItemKind.Avatar)
                    {
                        foreach (var item in ApplicationMonoBehaviour<UserDataManager>.Instance.GetFashionItem(false))
                        {
                            if (item.itemId == prizeResult.itemId)
                            {
                                nowHaveNum++;
                            }
                        }

                    }
                    // インテリア
                    else if (exchangeCatalog.GetItemKind() == ItemModel.ItemKind.Interior)
                    {
                        // インテリア取得
                        var ownInteriors = ApplicationMonoBehaviour<UserDataManager>.Instance.GetInteriorItem();

                        // 一致するインテリアの数を確認
                        foreach (var ownInterior in ownInteriors)
                        {
                            if (ownInterior.itemId == prizeResult.itemId)
                            {
                                nowHaveNum++;
                            }
                        }
                    }

                    // 持ってない分の数計算
                    rest = exchangeCatalog.requirement.requiredItems[0].quantity - nowHaveNum;
                    isExchangeTarget = true;
                    break;
                }
            }

            // Items that are not exchange targets clear the text. A rest of 0 or less means enough
            // copies are owned, so the ready message is shown.
            if (!isExchangeTarget)
            {
                exchangeText.text = string.Empty;
            }
            else if (rest > 0)
            {
                exchangeText.text = string.Format(exchangeFormat, rest);
            }
            else
            {
                exchangeText.text = "色交換できるようになりました。";
            }


            // ピース系
            var targetObj = gachaRollConditionTxt.transform.parent.gameObject;
            // The parent of the condition text, which holds the balloon, is hidden unless a quest
            // model is passed in.
            targetObj.SetActive(false);
            var tmpQuest = gachaRollConditionQuestModel;
            if (tmpQuest != null)
            {
                targetObj.SetActive(true);
                // Progress goes up by one for this roll before IsClear is checked, so the roll
                // that reaches the goal shows the reward message.
                tmpQuest.IncreaseCurrent(1);

                if (tmpQuest.IsClear)
                {
                    var oldSize = gachaRollConditionBalloonTrans.sizeDelta;
                    // Only the width is changed to 570 to fit the longer reward text, and the
                    // height is kept.
                    gachaRollConditionBalloonTrans.sizeDelta = new Vector2(570, oldSize.y);
                    gachaRollConditionTxt.text = "ピース交換券を獲得しました！";
                }
                else
                {
                    gachaRollConditionTxt.text = string.Format("あと{0}回で イベントのピース交換券がもらえます", tmpQuest.GetRest());
                }
            }

            // The action array pairs the retry callback with Diamond, NormalTicket and
            // NonDuplicateTicket in that order, then close. Tapping the cover also closes.
            this.SetAction(new Action[] { () => { retry(GachaRollType.Diamond); }, () => { retry(GachaRollType.NormalTicket); }, () => {retry(GachaRollType.NonDuplicateTicket);} , close });
            this.SetCoverClickedAction(close);
            this.Open();
        }

        /// <summary>
        /// Enlarges the background by 204 and shifts the content, buttons, item and close button to
        /// make room for a third button. Each offset is added to the current value, so a second
        /// call would move everything again.
        /// </summary>
        private void SetThreeButtonLayout()
        {
            RectTransform backgroundRectTransform = this.imgBackground.rectTransform;
            backgroundRectTransform.sizeDelta = new Vector2(backgroundRectTransform.sizeDelta.x, backgroundRectTransform.sizeDelta.y + 204);

            ChangePositionY(contents, 104);
            ChangePositionY(objButtons, -20);
            ChangePositionY(item.gameObject, 100);
            ChangePositionY(objClose, 100);
        }

        /// <summary>
        /// Adds diffY to the local Y position, keeps X, and resets local Z to 0 through the Vector2
        /// conversion.
        /// </summary>
        private void ChangePositionY(GameObject obj, float diffY)
        {
            var backgroundTrans = obj.transform;
            var oldPos = backgroundTrans.localPosition;
            backgroundTrans.localPosition = new Vector2(oldPos.x, oldPos.y + diffY);
        }
    }
}
