//-----------------------------------
// ダイヤ購入 年齢確認ポップアップ
//-----------------------------------
using Selririx.Pocoran.Controllers.Common;
using System;
using UnityEngine;
using UnityEngine.UI;
using Selririx.Framework;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Util;

namespace Selririx.Pocoran.Controller
{
    /// <summary>
    /// Popup that makes the user pick an age tier before the diamond purchase popup opens.
    /// </summary>
    public class PurchaseAgeConfirmPopup : BasePopup
    {

        public Text txtCurrent;

        /// <summary>
        /// onCancelAction serves both as the fourth action and as the cover-click handler, so both
        /// ways of dismissing behave the same.
        /// </summary>
        public void Init(Action onCancelAction)
        {
            // Shows the user's current diamond balance taken from the status data.
            txtCurrent.text = ApplicationMonoBehaviour<UserDataManager>.Instance.GetStatus().diamond.ToString();
            
            // The three tier actions differ only in the string stored in
            // PurchaseManager.selectedAge before the diamond popup is shown; they are passed to
            // SetAction in tier1 to tier3 order.
            Action tier1 = () => {
                SingletonMonoBehaviour<Selririx.Pocoran.Manager.PurchaseManager>.Instance.selectedAge = "tier1";
                SingletonMonoBehaviour<Selririx.Pocoran.Manager.PurchaseManager>.Instance.ShowDiamondPopup();
            };

            Action tier2 = () => {
                SingletonMonoBehaviour<Selririx.Pocoran.Manager.PurchaseManager>.Instance.selectedAge = "tier2";
                SingletonMonoBehaviour<Selririx.Pocoran.Manager.PurchaseManager>.Instance.ShowDiamondPopup();
            };

            Action tier3 = () => {
                SingletonMonoBehaviour<Selririx.Pocoran.Manager.PurchaseManager>.Instance.selectedAge = "tier3";
                SingletonMonoBehaviour<Selririx.Pocoran.Manager.PurchaseManager>.Instance.ShowDiamondPopup();
            };
            
            // Logs the screen view under this name each time Init runs.
            ColomeGAUtil.LogScreen("DiamondPurchaseAgeConfirmPopup");
            // アクションのセット
            SetAction(tier1, tier2, tier3, onCancelAction);        
            // カバークリック
            SetCoverClickedAction(onCancelAction);
            // ポップアップを開く
            Open();
        }
        
    }
}
