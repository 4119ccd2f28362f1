/*
 * Makes a button act as a switch whose state is simply the sprite imgButton shows; OnDestroy
 * clears every sprite reference.
 */
using Selririx.Pocoran.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controllers.Common
{
	/// <summary>
	/// スイッチ擬態ボタン。
	/// </summary>
	public class UISwitchButton : UICommonButton
	{
		public Sprite spriteOn;				// ONの時に表示する画像
		public Sprite spriteOff;				// OFFの時に表示する画像

		public Image imgButton;			// ON/OFFの状態表示用

		public bool IsSelect
		{
			get
			{
				// Reads true only while imgButton shows spriteOn; null or any other sprite reads
				// as off.
				return this.imgButton.sprite == this.spriteOn;
			}
			set
			{
				this.imgButton.sprite = value ? this.spriteOn : this.spriteOff;
			}
		}

		void OnDestroy()
		{
			ReleaseImages();
		}

		public void ReleaseImages()
		{
			spriteOn = null;
			spriteOff = null;
			if (imgButton != null)
			{
				imgButton.sprite = null;
				imgButton = null;
			}
		}
	}

}
