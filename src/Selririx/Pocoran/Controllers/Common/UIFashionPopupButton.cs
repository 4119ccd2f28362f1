using System.Collections.Generic;
using Selririx.Pocoran.Models;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controllers.Common {
	/// <summary>
	/// UI fashion popup button.
	/// </summary>
	public class UIFashionPopupButton : UICommonButton {
		/// <summary>
		/// The image button.
		/// </summary>
		public Image imgButton;

		/// <summary>
		/// The text button.
		/// </summary>
		public Text txtButton;

		public UITabButton.Data info;

		/// <summary>
		/// Sets the info.
		/// </summary>
		public void SetInfo(UITabButton.Data info, List<FashionPopupTextData> datas) {
			this.info = info;

			imgButton.sprite = info.normalImage;

			if (txtButton != null) {
				// The loop has no break, so when several entries share the key the last one wins.
				// With no match, the text stays unchanged.
				for (int i = 0; i < datas.Count; i++) {
					if (datas[i].key == info.name) {
						txtButton.text = datas[i].text;
					}
				}
			}
		}
	}
}
