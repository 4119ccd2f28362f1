/*
 * Shows a lock toggle whose state mirrors whether a non-empty child-lock password is stored.
 * Turning it on with no password opens the setting popup, and turning it off with a password opens
 * the release popup. Cancelling either popup puts the toggle back. Both popups change the stored
 * file, so the handler reads it again on every change.
 */
using Selririx.Pocoran.Controllers.Common;
using UnityEngine;
using UnityEngine.UI;
using Selririx.Pocoran.Managers;
using UniLinq;
using UniRx;
using UniRx.Triggers;
using Selririx.Framework;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Common;

namespace Selririx.Pocoran.Controllers.Config
{
	/// <summary>
    /// チャイルドロックのコントローラー。
	/// </summary>
	public class ChildlockTogglePopupController : BasePopup
    {
        /// <summary>
        /// トグル。
        /// </summary>
        public SlideToggle toggle;

        /// <summary>
        /// チャイルドロック パスワード 設定画面のプレハブ。
        /// </summary>
        public ChildlockPassSettingPopupController passSettingPopupPrefab;

        /// <summary>
        /// チャイルドロック 解除画面のプレハブ
        /// </summary>
        public ChildlockReleasePopupController releasePopupPrefab;

		/// <summary>
		/// パラメータをセットして表示する。
        /// </summary>
        /// <param name="onCancelAction">キャンセルのタイミングで実行する処理</param>
        public void SetInfo(System.Action onCancelAction)
		{
            
            // パスワード (ない場合はヌルを返し、　パスワードを設定していない前提で進める)
            var absPassFilePath = PersistenceUtility.GetAbsolutePersistentDataPath() + "/" + GlobalSettings.ChildlockPassFileName;
			var password = PersistenceUtility.ESRead<string>(absPassFilePath);
			// A stored "1234" starts the toggle on; null or empty starts it off.
			toggle.SetOnOrOff (!string.IsNullOrEmpty(password));
			
            // トグルの状態が変わったときの処理
			toggle.OnToggleChangeAsObservable()
				.Subscribe(value => 
					{
						// キャッシュを入手 (null or string) 
                        password = PersistenceUtility.ESRead<string>(absPassFilePath);
                        
                        // 一端パスワード設定画面または解除画面を開き、OKを押したら設定やロック解除を行い、
						// キャンセルを押したらトグルの状態を元に戻す。
						if (value) {    // LOCK ON
							// 設定に移行する場合の処理
							if (string.IsNullOrEmpty (password)) {
								// Reached only when no password is stored; switching on with one
								// already stored opens nothing.
								ChildlockPassSettingPopupController popup = PopupManager.Instance.
								                                            Create<ChildlockPassSettingPopupController> (passSettingPopupPrefab);
								popup.SetInfo(
                                    () =>
									{
                                        // キャンセル時は前の状態に戻す
										toggle.SetOff();
									});
							}
						} else {		// LOCK OFF
							// 解除に移行する場合の処理
							if (!string.IsNullOrEmpty (password)) {
								// Passes the stored password so the release popup can compare
								// against it; switching off with none stored opens nothing.
								ChildlockReleasePopupController popup = PopupManager.Instance.
								                                        Create<ChildlockReleasePopupController> (releasePopupPrefab);
							popup.SetInfo (password, new System.Action(() =>
								{
									// キャンセル時は前の状態に戻す
									toggle.SetOn();
								}));
							}
						}
					});

			// This popup's own cancel and cover taps run onCancelAction.
			this.SetAction(onCancelAction);
            SetCoverClickedAction(onCancelAction);
			Open();
		}
	}
}
