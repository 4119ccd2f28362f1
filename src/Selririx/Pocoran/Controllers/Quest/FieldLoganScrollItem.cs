/*
 * One log row, which shows the text of FieldLogan.Logs at its index over a striped background.
 */
using Selririx.Framework;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controllers.Quest {
	
	public class FieldLoganScrollItem : UIMonoBehaviour
	{


		[SerializeField]
		private Image backImage;


		[SerializeField]
		private Text logText;


		[Multiline]
		[SerializeField]
		private string log;


		[SerializeField]
		private float backAlpha = 0.3f;


		public void UpdateItem(int idx) {

			// idx % 2 gives 0 or 1, so even rows are black and odd rows white, both at backAlpha.
			var alpha = idx % 2;
			this.backImage.color = new Color(alpha, alpha, alpha, this.backAlpha);

			// The text is also kept in the serialized multiline field, where it can be seen in the
			// inspector.
			this.log = FieldLogan.Logs[idx];
			this.logText.text = this.log;
		}

	}
}
