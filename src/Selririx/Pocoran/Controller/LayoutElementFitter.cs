/*
 * Copies a target RectTransform's sizeDelta into the LayoutElement's minimum and preferred width,
 * height or both. It does this on Awake and every frame, including in edit mode, so layout groups
 * size this element like the target.
 */
using Selririx.Framework;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
	[RequireComponent (typeof(LayoutElement))]
	[ExecuteInEditMode]
	public class LayoutElementFitter : UIMonoBehaviour
	{
		public bool horizontal;

		public bool vertical;

		public RectTransform target;


		LayoutElement _element;

		public LayoutElement Element {
			get {
				if (_element == null) {
					_element = GetComponent<LayoutElement> ();
				}
				return _element;
			}
		}

		void Awake ()
		{
			Refresh ();
		}

		void Update ()
		{
			Refresh ();
		}

		void Refresh ()
		{
			// Nothing is written when there is no target or when both axes are off.
			if (target == null || horizontal == false && vertical == false) {
				return;
			}

			var size = target.sizeDelta;
			if (horizontal) {
				Element.minWidth = size.x;
				Element.preferredWidth = size.x;
			}
			if (vertical) {
				Element.minHeight = size.y;
				Element.preferredHeight = size.y;
			}
		}
	}
}
