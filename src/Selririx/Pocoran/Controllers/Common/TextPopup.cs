/*
 * Popup whose SetText fills its Text slots in order with the given messages.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controllers.Common {
    /// <summary>
	/// TextPopup.
	/// </summary>
	public class TextPopup : BasePopup {
		/// <summary>
		/// texts
		/// </summary>
		public Text[] texts;

		/// <summary>
		/// SetText
		/// </summary>
		public void SetText(params string[] messages) {
			// Slots beyond the messages are emptied, and messages beyond the slots are ignored.
			for (int i = 0, count = texts.Length, messageCount = messages.Length; i < count; i++) {
				if (i < messageCount) {
					texts[i].text = messages[i];
				} else {
					texts[i].text = string.Empty;
				}
			}
		}
	}
}
