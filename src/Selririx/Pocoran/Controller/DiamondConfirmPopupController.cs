/*
 * A confirmation popup for spending diamonds to finish something at once. The diamond overload
 * builds the texts and a confirm action that checks the balance when pressed. With enough diamonds
 * it runs onNext; otherwise it opens the purchase start popup with onPurchase and onCancel. The
 * text overload sets both texts, makes a tap on the cover act as cancel, wires the buttons and
 * opens the popup.
 */
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Managers;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
    /// <summary>
    /// ダイヤ確認画面
    /// </summary>
    public class DiamondConfirmPopupController : BasePopup
    {
        public Text mainText;
        public Text subText;

        /// <summary>
        /// 情報セット
        /// </summary>
        public void SetInfo(long diamond, System.Action onNext, System.Action onCancel, System.Action onPurchase){
            SetInfo(
                "今すぐ完成",
                string.Format("{0}ダイヤを消費して、\n今すぐ完成させますか？", diamond),
                delegate
                {
                    if (ApplicationMonoBehaviour<UserDataManager>.Instance.IsEnoughDiamond(diamond))
                    {
                        onNext();
                    }
                    else
                    {
                        SingletonMonoBehaviour<Selririx.Pocoran.Manager.PurchaseManager>.Instance.ShowStartPurchasePopup(onPurchase, onCancel);
                    }

                },
                onCancel
            );
        }

        /// <summary>
        /// 情報セット
        /// </summary>
        public void SetInfo(string mainText, string subText, System.Action onNext, System.Action onCancel){
            this.mainText.text = mainText;
            this.subText.text = subText;

            SetCoverClickedAction(onCancel);
            SetAction(onNext, onCancel);

            Open();
        }
    }
}
