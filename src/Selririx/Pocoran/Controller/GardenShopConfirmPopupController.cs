/*
 * Runs the confirm popup for bartering a garden shop item: it shows the item, its evolution
 * stages, the required materials and a count chosen with plus and minus buttons. Init fills the
 * labels and caps the count from stock, fills the item and material cells, sets the count to 1 and
 * wires the positive callback to send a purchase for the current count. UpdateView rechecks level,
 * stock, materials and any disable message each time the count changes, and it greys out the
 * confirm button when a check fails. Pointer events and the ExchangeCountLoop coroutine share
 * exchangeDirection and isFirstExchange so that a tap steps once and a held button repeats.
 */
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Triggers;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using EventTriggerType = UnityEngine.EventSystems.EventTriggerType;
using UnityEngine.UI;


namespace Selririx.Pocoran.Controller
{
    public class GardenShopConfirmPopupController : SoundPopupController
    {
        /// <summary>
        /// Upper bound for one purchase, also used as the whole cap when stock is unlimited.
        /// </summary>
        private const int MAX_EXCHANGE_COUNT = 10;

        public ShopItem info;

        public Text txtName;
        public Text txtTitle;
        public Text txtDescription;
        public Text txtRequiredLevel;
        public Text txtItemCount;

        public GardenShopPopupItemCellController[] itemTree;
        public GardenShopPopupMaterialCellController[] materials;

        [SerializeField] private Text numberText;
        [SerializeField] private UICommonButton plusButton;
        [SerializeField] private UICommonButton minusButton;

        /// <summary>
        /// Starts at 0 so that Init's UpdateExchangeCount(1) raises it to exactly 1.
        /// </summary>
        private int exchangeCount = 0;
        /// <summary>
        /// Always at least 1 after Init, because a sold-out or over-sold stock is clamped up to 1.
        /// </summary>
        private int maxExchangeCount;

        /// <summary>
        /// Only read in UpdateView, so call SetDisable before Init, or the message shows only after
        /// the next count change.
        /// </summary>
        private string disableMessage = string.Empty;

        private Action<RequiredItem> onMaterialClicked;

        private Material grayMaterial;

        public void SetDisable(string message)
        {
            this.disableMessage = message;
        }

        public void Init(ShopItem info, Action<RequiredItem> onMaterialClicked, Action<ShopRequestDao.ShopPurchaseItem> positive, Action negative)
        {
            this.info = info;
            this.onMaterialClicked = onMaterialClicked;

            this.txtName.text = info.GetName();
            this.txtRequiredLevel.text = string.Format("交換可能レベル：{0}〜", info.requirement.levelCapacity);

            Stock stock = info.GetCurrentStock();
            var soldCount = (int)UserDataManager.Instance.GetItemPurchasedCount(info.itemId, info.shopItemId);
            var ownedItemCount = info.GetItemCount();

            // A missing stock or a negative quantity means unlimited stock, shown as "∞" and
            // capped only by MAX_EXCHANGE_COUNT.
            if (stock == null || stock.quantity < 0)
            {
                this.txtItemCount.text = string.Format("交換数: {0}/∞" + "\n" + "所持数: {1}", soldCount, ownedItemCount);
                maxExchangeCount = MAX_EXCHANGE_COUNT;
            }
            else
            {
                this.txtItemCount.text = string.Format("交換数: {0}/{1}" + "\n" + "所持数: {2}", soldCount, stock.quantity, ownedItemCount);
                // Remaining stock, capped at 10; for example stock 5 with 3 sold gives 2.
                maxExchangeCount = Math.Min(stock.quantity - soldCount, MAX_EXCHANGE_COUNT);
            }

            if (maxExchangeCount <= 0)
            {
                maxExchangeCount = 1;
            }


            ItemModel.ItemKind itemKind = info.GetItemModel().GetItemKind();
            ItemEvolutionTree evolutionTree = ServerMasterManager.Instance.GetEvolutionTree(info.itemId);
            // Garden and Interior items show one cell per evolution stage; unused cells get -1,
            // which makes the cell show its text object instead of an image.
            if (itemKind == ItemModel.ItemKind.Garden || itemKind == ItemModel.ItemKind.Interior)
            {
                int tierCnt = evolutionTree == null || evolutionTree.itemEvolutionStage.IsNullOrEmpty() ? 0 : evolutionTree.itemEvolutionStage.Count;
                for (int i = 0; i < this.itemTree.Length; ++i)
                {
                    // Cell 0 is always filled; with no stages it falls back to the shop item
                    // itself.
                    if (i == 0 || i < tierCnt)
                    {
                        if (i < tierCnt)
                        {
                            this.itemTree[i].Init(evolutionTree.itemEvolutionStage[i]);
                        }
                        else
                        {
                            this.itemTree[i].Init(info.itemId);
                        }
                    }
                    else
                    {
                        this.itemTree[i].Init(-1);
                    }
                }
            }
            else
            {
                // Other kinds show only the item in the first cell and hide the rest.
                for (int i = 0; i < this.itemTree.Length; ++i)
                {
                    if (i == 0)
                    {
                        this.itemTree[i].Init(info.itemId);
                    }
                    else
                    {
                        this.itemTree[i].gameObject.SetActive(false);
                    }
                }
            }

            // In the field scene, material cells get no click action.
            bool isField = ColomeUtil.IsScene("field");
            List<RequiredItem> items = info.requirement.requiredItems;
            for (int i = 0; i < this.materials.Length; ++i)
            {
                if (i < items.Count)
                {
                    this.materials[i].Init(items[i]);
                    if (!isField)
                    {
                        // A material click stores the callback in onClickedAction and closes the
                        // popup; the click only counts while IsIdel is true.
                        this.materials[i].SetAction((_) =>
                        {
                            onClickedAction = () =>
                            {
                                if (onMaterialClicked != null)
                                {
                                    onMaterialClicked(_.item);
                                }
                            };
                            Close();
                        }, () => IsIdel);
                    }
                }
                else
                {
                    this.materials[i].Init(null);
                }
            }

            // Reads the confirm button's material before UpdateView clears it, so it can be
            // restored when a check fails.
            grayMaterial = buttons[0].image.material;
            normalColor = numberText.color;

            // 枚数上限
            UpdateExchangeCount(1);

            UpdateView(true);

            // The base Init receives a positive action that reads exchangeCount when the button is
            // pressed, not when Init runs.
            Init
            (
                () =>
                {
                    if (positive != null)
                    {
                        positive(new ShopRequestDao.ShopPurchaseItem(this.info, this.exchangeCount));
                    }
                },
                negative
            );

            // During the new field tutorial the count buttons stop receiving raycasts, so the
            // count stays at 1.
            if (Tutorial.IsNewFieldTutorial())
            {
                Tutorial.SetRaycastAndColor(false, plusButton.gameObject.transform);
                Tutorial.SetRaycastAndColor(false, minusButton.gameObject.transform);
            }
            else
            {
                // ボタンを押しているかどうか
                Observable.Merge
                (
                    plusButton.OnPointerDownAsObservable().Select((a) => 1),
                    minusButton.OnPointerDownAsObservable().Select((a) => -1)
                ).Subscribe
                (
                    (n) =>
                    {
                        isFirstExchange = true;
                        exchangeDirection = n;
                    }
                ).AddTo(this.gameObject);

                // ボタンを離したとき
                Observable.Merge
                (
                    plusButton.OnPointerUpAsObservable().Select((a) => 1),
                    minusButton.OnPointerUpAsObservable().Select((a) => -1)
                ).Subscribe
                (
                    (n) =>
                    {
                        exchangeDirection = 0;
                        // A release steps the count only if the loop has not stepped it yet, so a
                        // short tap moves it by exactly one.
                        if (isFirstExchange)
                            UpdateExchangeCount(n);
                        isFirstExchange = true;
                    }
                ).AddTo(this.gameObject);
            }

            StartCoroutine(this.ExchangeCountLoop());
        }

        /// <summary>
        /// isFirstUpdate is true only for the call from Init, so the confirm button gets just one
        /// NaviComponent.
        /// </summary>
        private void UpdateView(bool isFirstUpdate)
        {
            string desc = string.Empty;
            bool isMaterialNG = true;

            List<RequiredItem> items = info.requirement.requiredItems;
            // Updates each material's required amount and colour for the current count.
            for (int i = 0; i < items.Count; ++i)
            {
                materials[i].SetCount(exchangeCount);
            }

            // The checks run in a fixed order and the first one that fails sets the title and
            // description.
            if (!info.IsLevelEnough())
            {
                txtTitle.text = "レベルが足りません";
                desc = "購入可能なレベルに達しておりません。";
            }
            else if (!info.IsStock())
            {
                txtTitle.text = "在庫がありません";
                desc = "既に限界まで購入しています。";
            }
            else if (!info.requirement.IsBuyable(exchangeCount))
            {
                txtTitle.text = "アイテムがありません";
                desc = "必要なアイテムが不足しています。";
                // 必要素材不足時はメニングへ遷移するボタンを追加
                NaviComponent naviComponent = materials[0].gameObject.GetComponent<NaviComponent>();
                // Reuses an existing NaviComponent so repeated count changes don't stack
                // components on the first material cell.
                if (naviComponent == null)
                {
                    naviComponent = materials[0].gameObject.AddComponent<NaviComponent>();
                }
                naviComponent.SetTargetId("buy_" + info.itemId);
            }
            else if (!disableMessage.IsNullOrEmpty())
            {
                txtTitle.text = "交換できません";
                desc = this.disableMessage;
            }
            else
            {
                // 物々交換が選択可能
                buttons[0].enabled = true;
                buttons[0].image.material = null;
                if (isFirstUpdate)
                {
                    // この時点で該当オブジェクトが消えていたら落とす
                    NaviComponent naviComponent = buttons[0].gameObject.AddComponent<NaviComponent>();
                    naviComponent.SetTargetId("buy_" + info.itemId);
                }

                txtTitle.text = "物々交換をしますか？";
                desc = "交換をすると、素材のアイテムはなくなります。";
                isMaterialNG = false;
            }

            txtDescription.text = desc;
            numberText.text = exchangeCount.ToString();

            // Any failed check turns the description into a toast, disables the button and applies
            // the grey material.
            if (isMaterialNG)
            {
                toastMessageText.text = desc;
                buttons[0].enabled = false;
                buttons[0].image.material = grayMaterial;

                // The alpha check makes the dim and fade-in run only on the change from valid to
                // invalid, not on every update.
                if (numberText.color.a == 1)
                {
                    numberText.color = new Color
                    (
                        numberText.color.r,
                        numberText.color.g,
                        numberText.color.b,
                        0.5f
                    );
                    toastMessageCanvas.DOFade(1, 0.30f);
                }
            }
            else
            {
                // Likewise, full alpha and the toast fade-out are restored only when the state
                // turns valid again.
                if (numberText.color.a != 1)
                {
                    numberText.color = new Color
                    (
                        numberText.color.r,
                        numberText.color.g,
                        numberText.color.b,
                        1.0f
                    );
                    toastMessageCanvas.DOFade(0, 0.60f);
                }
            }
        }

        /// <summary>
        /// +1 while plus is held, -1 while minus is held, 0 when neither is held.
        /// </summary>
        private int exchangeDirection = 0;

        /// <summary>
        /// True after a press or release, so the loop waits longer before its first automatic step;
        /// false once the loop has stepped.
        /// </summary>
        private bool isFirstExchange;

        /// <summary>
        /// Clamps the count to the range 1 to maxExchangeCount; for example, with a max of 3,
        /// pressing plus at 3 leaves it at 3 and pressing minus at 1 leaves it at 1.
        /// </summary>
        private void UpdateExchangeCount(int n)
        {
            if (n < 0)
            {
                if (maxExchangeCount==0)
                {
                    return;
                }
                exchangeCount = Math.Max(exchangeCount + n, 1);
            }
            else
            {

                exchangeCount = Math.Min(exchangeCount + n, maxExchangeCount);
            }

            UpdateView(false);
        }

        [SerializeField]
        private CanvasGroup toastMessageCanvas;

        [SerializeField]
        private Text toastMessageText;

        private Color normalColor;

        /// <summary>
        /// Runs for the popup's lifetime and makes held buttons repeat.
        /// </summary>
        private IEnumerator ExchangeCountLoop()
        {
            while (this.gameObject != null)
            {
                // While a press is fresh, the loop waits up to 0.8 seconds before repeating; after
                // that it steps about every 0.1 seconds plus one frame.
                if (!isFirstExchange)
                    yield return new WaitForEndOfFrame();
                else
                    yield return new WaitForSeconds(0.8f);

                // With no button held, the loop only keeps waiting.
                if (exchangeDirection == 0)
                {
                    // やめる
                    continue;
                }

                // Clearing the flag stops the following release from adding an extra step.
                isFirstExchange = false;
                UpdateExchangeCount(exchangeDirection);
                yield return new WaitForSeconds(0.1f);
            }
        }
    }
}
