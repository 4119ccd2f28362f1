/*
 * Settings popup with two toggles, one for power saving and one for a capacity mode, both stored
 * in PlayerPrefs. Toggle changes only update the fields. The stored values are written when the
 * popup closes, by one action that both the close action and cover taps run. That action also sets
 * ManekinManager.Instance.RevMaxCount from the stored capacity mode.
 */
using Selririx.Pocoran.Controllers.Common;
using UnityEngine;
using UnityEngine.UI;
using Selririx.Pocoran.Managers;
using UniLinq;
using UniRx;
using UniRx.Triggers;
using Selririx.Pocoran.Common;
using Selririx.Framework;
using Selririx.Pocoran.Manager;

namespace Selririx.Pocoran.Controllers.Config
{
    /// <summary>
    /// 省電力モードのコントローラー。
    /// </summary>
    public class GraphicConfigPopupController : BasePopup
    {
        /// <summary>
        /// 省電力トグル。
        /// </summary>
        public SlideToggle powerSaveToggle;

        /// <summary>
        /// 省電力トグル（ON/OFF）
        /// </summary>
        bool isPowerSaveEnabled;

        /// <summary>
        /// まねきんストック倍増化トグル。
        /// </summary>
        public SlideToggle manekinLimitToggle;

        /// <summary>
        /// まねきん(管理人含む)ストックで上限を増やす（ON/OFF）
        /// </summary>
        private bool isManekinLimitEnabled;

        /// <summary>
        /// 省電力トグルのステートを変えた場合
        /// </summary>
        /// <param name="isChecked"></param>
        void OnPowerSaveToggleChanged(bool isChecked)
        {
            // Only the field changes; PlayerPrefs is written later by SendPreference.
            isPowerSaveEnabled = isChecked;
        }

        /// <summary>
        /// まねきんストックトグルのステートを変えた場合
        /// </summary>
        /// <param name="isChecked"></param>
        void OnManekinLimitToggleChanged(bool isChecked)
        {
            isManekinLimitEnabled = isChecked;
        }

        /// <summary>
        /// パラメーターをプファレンス情報に送る
        /// </summary>
        void SendPreference()
        {
            // 省電力モードステートの状況を確認
            var isCurrentPowerSaveEnabled = PlayerPrefs.GetInt(GlobalSettings.KeyPowerSave) == 0 ? true : false;

            // ステートが変われば情報送信
            if (isPowerSaveEnabled != isCurrentPowerSaveEnabled)
            {
                // KeyPowerSave uses 0 for on, so a missing key, which GetInt reads as 0, counts as
                // on. A differing state flips the stored value; stored 1 with the toggle on writes
                // 0.
                var configPowerSave = PlayerPrefs.GetInt(GlobalSettings.KeyPowerSave) == 0 ? 1 : 0;
                PlayerPrefs.SetInt(GlobalSettings.KeyPowerSave, configPowerSave);
            }


            // まねきんストックトグルステートの状況を確認
            var isCurrentManekinLimitEnabled = PlayerPrefs.GetInt(GlobalSettings.KeyLowCapacityMode) == 1 ? true : false;

            // ステートが変われば情報送信 
            if (isManekinLimitEnabled != isCurrentManekinLimitEnabled)
            {
                // KeyLowCapacityMode uses 1 for on and anything else, including a missing key, for
                // off. A differing state writes the opposite; stored 0 with the toggle on writes
                // 1.
                var configManekinLimitEnabled = (PlayerPrefs.GetInt(GlobalSettings.KeyLowCapacityMode) == 1) ? 0 : 1;
                PlayerPrefs.SetInt(GlobalSettings.KeyLowCapacityMode, configManekinLimitEnabled);
            }
        }

        /// <summary>
        /// パラメータをセットして表示する。
        /// </summary>
        /// <param name="onCloseAction">閉じるタイミングで実行する処理</param>
        public void SetInfo(System.Action onCloseAction)
        {
            var action = new System.Action(() =>
            {
                // Preferences are written before onCloseAction runs, so the caller already finds
                // the new values in PlayerPrefs.
                SendPreference();

                if (onCloseAction != null) 
                {
                    onCloseAction();
                }

                // 管理人(manekin) の最スローアップトータル数を再設定。
                var revMaxCount = PlayerPrefs.GetInt(GlobalSettings.KeyLowCapacityMode) == 1 ? 5 : 9;  // プレファレンスが1ならRevMaxCount=5、それ以外ならRevMaxCount=9
                // Runs after onCloseAction and reads the value SendPreference has just written.
                ManekinManager.Instance.RevMaxCount = revMaxCount;
            });

            // Closeアクションを登録する。
            this.SetAction(() => action());

            // ポップアップ外側タップでCloseする。
            this.SetCoverClickedAction(() => action());

            // 省電力モードの状態を取得し、ボタンを設定する。
            // プレファレンスで0だったら true,  1だったら false 
            this.isPowerSaveEnabled = PlayerPrefs.GetInt(GlobalSettings.KeyPowerSave) == 0 ? true : false;
            // The field is loaded before subscribing, so an untouched toggle leaves SendPreference
            // nothing to write.
            this.powerSaveToggle.SetOnOrOff(this.isPowerSaveEnabled);

            this.powerSaveToggle.OnToggleChangeAsObservable().Subscribe(value => this.OnPowerSaveToggleChanged(value));

            // manekinストックUP化モードの状態を取得し、ボタンを設定する。
            // プレファレンスで1だったら true,  0だったら false 
            this.isManekinLimitEnabled = PlayerPrefs.GetInt(GlobalSettings.KeyLowCapacityMode) == 1 ? true : false;
            this.manekinLimitToggle.SetOnOrOff(this.isManekinLimitEnabled);

            this.manekinLimitToggle.OnToggleChangeAsObservable().Subscribe(value => this.OnManekinLimitToggleChanged(value));

            Open();
        }
    }

}
