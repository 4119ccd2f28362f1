/*
 * Runs the child-lock password setup popup. The setting button unlocks only after editing ends
 * with both fields at least MinLength characters long and equal, and any keystroke locks it again.
 * A click writes the password to a file under the persistent data path, shows a toast, and closes
 * the popup from the toast's callback.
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
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Controllers.Config
{
	/// <summary>
	/// チャイルドロックパスワード設定ポップアップのコントローラー。
	/// </summary>
	public class ChildlockPassSettingPopupController : BasePopupWithCover
	{
		/// <summary>
		/// パスワードの入力欄。
		/// </summary>
		public InputField passInputField;


		/// <summary>
		/// 確認用パスワードの入力欄。
		/// </summary>
		public InputField confirmInputField;

		/// <summary>
		/// ボタン。
		/// </summary>
		public Button settingButton;

		static readonly int MinLength = 4;

		/// <summary>
		/// パラメータをセットして表示する。
		/// </summary>
		/// <param name="onCancelAction">キャンセルのタイミングで実行する処理</param>
		public void SetInfo(System.Action onCancelAction)
		{
			// Starts disabled, so nothing can be saved before both fields match.
			settingButton.interactable = false;
			passInputField.OnEndEditAsObservable ().Subscribe (passText => 
				{
					// "1234" in both fields enables the button; "123" never does, being shorter
					// than MinLength.
					if (passText.Length >= MinLength && passText == confirmInputField.text)
					{
						settingButton.interactable = true;
					} 
				});

			confirmInputField.OnEndEditAsObservable ().Subscribe (confirmText => 
				{
					if (confirmText.Length >= MinLength && confirmText == passInputField.text)
					{
						settingButton.interactable = true;
					} 
				});

			// Any edit in either field disables the button, so only an end-edit check on the new
			// text can enable it again.
			passInputField.OnValueChangeAsObservable()
				.Merge (confirmInputField.OnValueChangeAsObservable())
				.Subscribe(_ => {settingButton.interactable = false;});


			settingButton.OnClickAsObservable ().Subscribe (_ =>
				{
					var passFilePath = PersistenceUtility.GetAbsolutePersistentDataPath() + "/" 
						+ GlobalSettings.ChildlockPassFileName;
					PersistenceUtility.ESWrite(passInputField.text, passFilePath);
					ToastManager.Instance.Create("パスワードの設定が完了しました。", 1, 
						() =>
						{
							this.Close();
						});
				});

			// Cancel and taps on the cover both run onCancelAction.
			this.SetAction(onCancelAction);
			SetCoverClickedAction(onCancelAction);
			
			Open();
		}
	}

}
