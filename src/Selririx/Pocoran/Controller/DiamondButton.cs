/*
 * A shop button for a diamond item that shows price, amount and bonus. SetInfo fills the texts
 * and, when the item has a payment bonus, shows either a campaign panel or a plain bonus line. In
 * campaign mode a colour index is picked from the price, and that index selects both the highlight
 * colour code and the panel sprite. Up to two present groups, diamonds and then a colour bonus,
 * are spawned side by side under the panel, which widens when both appear. The button is
 * interactable only when the item can be purchased.
 */
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
    /// <summary>
    /// ダイヤ商品用ボタン
    /// </summary>
    public class DiamondButton : UICommonButton
    {
        // 色一覧
        public static readonly string[] COLOR_CODE = new string[] { "ff0000", "fff71a", "fff71a" };

        // 表示内容
        public PurchaseItem info;

        public Text txtPrice;
        public GameObject objBonus;
        public Image imgBonus;
        /// <summary>
        /// Indexed by info.color like COLOR_CODE, and SetCampaignColor sets that index to 0, 1 or
        /// 2.
        /// </summary>
        public Sprite[] bonusSprites; // 配列にしてるのは、色一覧とリンクさせたいから
        public UINumberController txtAmount;

        // ノーマル向け
        public Text txtNormalBonus;

        // プレゼント用フィールド
        private int defaultLocalPositionX = -20;
        /// <summary>
        /// The x of a second present group, and also the extra width the panel gets when two groups
        /// show.
        /// </summary>
        private int secondLocalPositionX = 180;

        /// <summary>
        /// 情報セット
        /// </summary>
        /// <param name="info">情報</param>
        /// <param name="isCampaign">キャンペーン中か</param>
        public void SetInfo(PurchaseItem info, bool isCampaign) {
            this.info = info;

            txtPrice.text = info.GetPriceString();
            txtAmount.SetNumber(info.amount);

            // Both bonus displays start hidden; at most one is shown again below.
            objBonus.SetActive(false);
            txtNormalBonus.gameObject.SetActive(false);

            if (info.paymentBonus != null)
            {
                if (isCampaign)
                {
                    // キャンペーン系
                    objBonus.SetActive(true);
                    // Writes info.color from the price; for example, 800 becomes 1.
                    SetCampaignColor(info.price);

                    int x = defaultLocalPositionX;
                    if (info.paymentBonus != null)
                    {
                        // ダイヤプレゼント
                        if (info.paymentBonus.diamond > 0)
                        {
                            var presentGroup = CreatePresentObject(x);

                            // アイコンの画像取得
                            SingletonMonoBehaviour<SingleAssetBundleManager>.Instance.Load<Sprite>("dia_icon_diamond_png", false)
                                .Subscribe(sprite => {
                                    presentGroup.GetComponentInChildren<Image>().sprite = sprite;
                                })
                                .AddTo(gameObject);
                            var txtPresent = presentGroup.GetComponentInChildren<Text>();
                            // Rich text; for example, 50 diamonds with colour 0 reads ×
                            // <color=#ff0000>50</color>.
                            txtPresent.text = string.Format("× <color=#{0}>{1}</color>", COLOR_CODE[info.color], info.paymentBonus.diamond);
                            // Pushes the colour bonus group to the right of the diamond group.
                            x = secondLocalPositionX;
                        }
                        // 色ボーナスのプレゼント
                        if (info.paymentBonus.bonusItem != null)
                        {
                            var bonus = info.paymentBonus.bonusItem;
                            var presentGroup = CreatePresentObject(x);

                            // アイコンの画像取得
                            string iconName = "dia_icon_" + bonus.kind + "_png";
                            SingletonMonoBehaviour<SingleAssetBundleManager>.Instance.Load<Sprite>(iconName, false)
                                .Subscribe(sprite => {
                                    presentGroup.GetComponentInChildren<Image>().sprite = sprite;
                                })
                                .AddTo(gameObject);
                            var txtPresent = presentGroup.GetComponentInChildren<Text>();
                            txtPresent.text = string.Format("× <color=#{0}>{1}</color>", COLOR_CODE[info.color], bonus.point);

                            // ほんとは2つ(ダイヤと色ボーナス)とも出すから、
                            // もしダイヤも出るなら、横幅広げたい
                            if (x > defaultLocalPositionX){
                                var bonusRect = imgBonus.rectTransform.rect;
                                imgBonus.rectTransform.sizeDelta = new Vector2(bonusRect.width + secondLocalPositionX, bonusRect.height);
                            }
                        }
                    }
                    imgBonus.sprite = bonusSprites[info.color];
                }
                else
                {
                    // 通常
                    txtNormalBonus.gameObject.SetActive(true);
                    // Shown outside campaigns, and uses info.bonus rather than paymentBonus.
                    txtNormalBonus.text = string.Format("（ボーナス +{0} ダイヤ）", info.bonus);
                }
            }
            btn.interactable = info.canPurchase;
        }

        /// <summary>
        /// Loads the prefab from Resources on each call and places the copy under the bonus panel
        /// at the given x.
        /// </summary>
        private GameObject CreatePresentObject(float x) {
            //プレゼントを一旦生成してからボーナスを表示
            GameObject presentGroup = Instantiate(Resources.Load<GameObject>("Prefabs/Common/DiamondButtonBonusGroup"));
            presentGroup.transform.SetParent(objBonus.transform);
            presentGroup.transform.localScale = Vector2.one;
            presentGroup.transform.localPosition = new Vector2(x, 0);

            return presentGroup;
        }

        /// <summary>
        /// 金額に応じた色をセット
        /// 値段が500以下→0、1000以下→1、それ以外→2
        /// </summary>
        private void SetCampaignColor(long price)
        {
            if (price <= 500)
            {
                info.color = 0;
            }
            else if (price <= 1000)
            {
                info.color = 1;
            }
            else
            {
                info.color = 2;
            }
        }
    }
}
