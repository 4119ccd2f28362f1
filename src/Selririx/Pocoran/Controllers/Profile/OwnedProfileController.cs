/*
 * Edits the player's profile fields and validates each one, showing a message under it. Awake
 * subscribes validation to each field's end-of-edit event. The biography field also swaps between
 * its editable text and a separate display Text. Refresh loads the stored profile into the fields
 * and validates them all. IsChange, Save and CreateUpdateJson all read the current field text, to
 * detect edits, write them into the local profile and build an update payload.
 */
using UnityEngine;
using UnityEngine.UI;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Managers;
using JsonFx;
using UnityEngine.EventSystems;
using UniRx;
using Selririx.Framework;
using UniRx.Triggers;

namespace Selririx.Pocoran.Controllers.Profile
{
	/// <summary>
	/// プロフィール編集を制御する
	/// </summary>
	public class OwnedProfileController : UIMonoBehaviour
	{
		/// <summary>
		/// 名前
		/// </summary>
		public InputField txtName;

		/// <summary>
		/// 自己紹介
		/// </summary>
		public InputField txtBiography;

		/// <summary>
		/// 遊びに来てほしい場所
		/// </summary>
		public InputField txtVisit;

		/// <summary>
		/// 遊びに来て欲しいキャラ
		/// </summary>
		public InputField txtComing;

		/// <summary>
		/// 表示用：レベル
		/// </summary>
		public Text txtLevel;

		/// <summary>
		/// 表示用：ID（ポコラン）
		/// </summary>
		public Text txtId;

		/// <summary>
		/// Message labels paired one-to-one with the four input fields. InvalidedCheck writes an
		/// error into them, or clears them on success.
		/// </summary>
		public Text txtValidationName;
		public Text txtValidationBiography;
		public Text txtValidationVisit;
		public Text txtValidationComing;
		/// <summary>
		/// Display copy of the biography, shown while the input field's own text is hidden.
		/// </summary>
		public Text txtShowBiography;


		/// <summary>
		/// スクロールバー（iOSの編集画面対応）
		/// </summary>
		public Scrollbar scroll;

		/// <summary>
		/// NORMAL and TRANSPARENCY share the same RGB and differ only in alpha, 0xFF versus 0x00.
		/// Swapping them shows or hides a text without changing its color.
		/// </summary>
		public static readonly Color32 NORMAL = new Color32 (0x6A, 0x54, 0x34, 0xFF);
		public static readonly Color32 TRANSPARENCY = new Color32 (0x6A, 0x54, 0x34, 0x00);

		private void Awake ()
		{
			this.txtName.OnEndEditAsObservable ().Subscribe ((string _) => CheckName ());

			// On tap, the editable text is revealed and the display copy is hidden. The display
			// copy is set to a single space rather than emptied.
			this.txtBiography.OnPointerClickAsObservable ().Subscribe ((PointerEventData _) => {
				this.txtBiography.textComponent.color = NORMAL;
				this.txtShowBiography.color = TRANSPARENCY;
				this.txtShowBiography.text = " ";
			});

			// After editing, the swap is reversed and the finished text is copied into the display
			// copy before validating.
			this.txtBiography.OnEndEditAsObservable ().Subscribe ((string a) => {
				this.txtBiography.textComponent.color = TRANSPARENCY;
				this.txtShowBiography.color = NORMAL;
				this.txtShowBiography.text = a;
				CheckBiography ();
			});

			this.txtVisit.OnEndEditAsObservable ().Subscribe ((string _) => CheckVisit ());
			this.txtComing.OnEndEditAsObservable ().Subscribe ((string _) => CheckComing ());

		}

		public void Refresh ()
		{
			var profile = UserDataManager.Instance.GetProfile ();
			this.txtName.text = profile.GetName ();
			this.txtBiography.text = profile.GetBiography ();
			this.txtVisit.text = profile.GetVisit ();
			this.txtComing.text = profile.GetCome ();
			this.txtLevel.text = "Lv." + profile.level;
			this.txtId.text = "ID:" + profile.GetFriendId ();
			// The display copy is synced here because assigning txtBiography.text does not go
			// through the end-edit subscription.
			this.txtShowBiography.text = this.txtBiography.text;
			CheckAll ();
		}


		public string CreateUpdateJson ()
		{
			return UserProfile.CreateUpdateJson (txtName.text, txtBiography.text, txtVisit.text, txtComing.text);
		}

		public void Save ()
		{
			UserProfile profile = UserDataManager.Instance.GetProfile ();
			// This updates only the local profile object. CreateUpdateJson builds the payload from
			// the same four fields.
			profile.SetData (txtName.text, txtBiography.text, txtVisit.text, txtComing.text);
		}

		public bool IsChange ()
		{
			UserProfile profile = UserDataManager.Instance.GetProfile ();

			// The result is true if any one of the four fields differs from the stored profile.
			if (profile.GetBiography () == txtBiography.text && profile.GetVisit () == txtVisit.text
			    && profile.GetCome () == txtComing.text && profile.GetName () == txtName.text) {
				return false;
			} else {
				return true;
			}
		}


		public bool CheckAll ()
		{
			// All four checks run before the results are combined, so every validation label is
			// refreshed even after the first failure.
			bool nameResult = CheckName ();
			bool bioResult = CheckBiography ();
			bool visitResult = CheckVisit ();
			bool comingResult = CheckComing ();

			if (false == nameResult || false == bioResult || false == visitResult || false == comingResult) {
				return false;
			}

			return true;
		}


		public bool CheckName ()
		{
			return InvalidedCheck (this.txtName, this.txtValidationName);
		}

		public bool CheckBiography ()
		{
			return InvalidedCheck (this.txtBiography, this.txtValidationBiography);
		}

		public bool CheckVisit ()
		{
			return InvalidedCheck (this.txtVisit, this.txtValidationVisit);
		}

		public bool CheckComing ()
		{
			return InvalidedCheck (this.txtComing, this.txtValidationComing);
		}

		/// <summary>
		/// Returns true when the text is valid. The rules are tried in order and the first failure
		/// sets its message: fewer than 2 characters, more than characterLimit, any code point
		/// above 0xFFFF (outside the Basic Multilingual Plane), and only spaces. Lengths count
		/// UTF-16 units, so empty text fails the first rule.
		/// </summary>
		private bool InvalidedCheck (InputField field, Text txtValidation)
		{
			var text = field.text;
			var limit = field.characterLimit;
			if (text.Length < 2) {
				txtValidation.text = "2文字以上入力してください。";
				return false;
			}
			if (text.Length > limit) {
				txtValidation.text = limit + "文字以内で入力してください。";
				return false;
			}

			foreach (var code in text.GetUnicodeCodePoints()) {
				if (code > 0xFFFF)
				{
					txtValidation.text = "登録できない文字が含まれています。";
					return false;
				}
			}

			// Only the ASCII space and the full-width ideographic space count as blank here. For
			// example, two spaces fail, while a tab counts as a real character.
			var isNotP_os = false;
			foreach(var c in text)
			{
				switch(c) {
					case ' ':
					case '　':
						 continue;
					default: isNotP_os = true;
						break;
				}
				if (isNotP_os) break;
			}
			if (!isNotP_os) {
				txtValidation.text = "空白でない文字を入力してください。";
				return false;
			}
			txtValidation.text = string.Empty;
			return true;
		}
	}
}
