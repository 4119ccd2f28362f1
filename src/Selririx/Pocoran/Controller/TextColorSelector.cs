/*
 * Sets the Text on the same object to a preset color chosen by index, ignoring any index outside
 * the array. The Text component is fetched on first use and then cached.
 */
using UnityEngine;
using UnityEngine.UI;
using Selririx.Framework;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// 文字の色を番号で切り替える(ImageSelector の文字版)
	/// </summary>
	[RequireComponent(typeof(Text))]
	public class TextColorSelector : UIMonoBehaviour
	{
		public Color[] colors = new Color[0];

		private Text target;

		public Text Target
		{
			get
			{
				if (target == null)
				{
					target = GetComponent<Text>();
				}
				return target;
			}
		}

		/// <summary>index 番目の色にする. 範囲外なら変えない</summary>
		public void SetColor(int index)
		{
			// With an empty colors array, no index ever applies.
			if (index >= 0 && index < colors.Length)
			{
				Target.color = colors[index];
			}
		}
	}
}
