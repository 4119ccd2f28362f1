/*
 * Runs the child-lock release popup. The button enables once editing ends with at least MinLength
 * characters and disables on any change. A click compares the text with the given password: a
 * match removes the stored password and closes after a toast, while a mismatch only shows a toast
 * and leaves the popup open.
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
	/// チャイルドロック解除ポップアップのコントローラー。
	/// </summary>
	public class ChildlockReleasePopupController : BasePopupWithCover
	{
		/// <summary>
		/// パスワードの入力欄。
		/// </summary>
		public InputField passInputField;

		/// <summary>
		/// ボタン。
		/// </summary>
		public Button releaseButton;

		static readonly int MinLength = 4;

		/// <summary>
		/// パラメータをセットして表示する。
		/// </summary>
		/// <param name="password">現在設定されているチャイルドロックのパスワード</param>
		/// <param name="onCancelAction">キャンセルのタイミングで実行する処理</param>
		public void SetInfo(string password, System.Action onCancelAction)
		{
			releaseButton.interactable = false;

			// Only the length is checked here; the password itself is checked on click.
			passInputField.OnEndEditAsObservable ()
				.Subscribe(passText => {if (passText.Length >= MinLength){ releaseButton.interactable = true; }});

			passInputField.OnValueChangeAsObservable ()
				.Subscribe(passText => {releaseButton.interactable = false;});



			releaseButton.OnClickAsObservable ()
				.Subscribe (_ =>
					{
						// Exact, case-sensitive string comparison.
						if (passInputField.text == password)
						{
							PersistenceUtility.RemoveCache(GlobalSettings.ChildlockPassFileName);
							ToastManager.Instance.Create("チャイルドロックを解除しました。", 1,
								() =>
								{
									this.Close();
								});
							
						}
						else
						{
							ToastManager.Instance.Create("パスワードが異なります。", 1);
						}
					});

			// Cancel and taps on the cover both run onCancelAction.
			this.SetAction(onCancelAction);
			SetCoverClickedAction(onCancelAction);
            
			Open();
		}
	}

}
