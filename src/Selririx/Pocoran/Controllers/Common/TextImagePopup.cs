using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controllers.Common {
    /// <summary>
	/// TextImagePopup.
	/// </summary>
	public class TextImagePopup : BasePopup {
		/// <summary>
		/// imgText
		/// </summary>
		public Image imgText;
	}
}
