/*
 * Shows one sprite from an array on the required Image, hides the Image for out-of-range indices,
 * and clears all sprite references when destroyed.
 */
using Selririx.Framework;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
	[RequireComponent (typeof(Image))]
	public class ImageSelector : UIMonoBehaviour
	{
		public Sprite[] sprites;

		Image _image;

		public Image Image {
			get {
				if (_image == null) {
					_image = GetComponent<Image> ();
				}
				return _image;
			}
		}

		/// <summary>
		/// Set(5) on three sprites hides the Image. A null slot shows or hides it according to
		/// isNullEnable.
		/// </summary>
		public void Set (int index, bool isNullEnable = true)
		{
			if (index >= 0 && index < sprites.Length) {
				Image.sprite = sprites [index];

				if (sprites [index] == null) {
					SetEnable (isNullEnable);
				} else {
					SetEnable (true);
				}
			} else {
				SetEnable (false);
			}
		}

		public void SetEnable (bool enable)
		{
			Image.enabled = enable;
		}

		void OnDestroy ()
		{
			ReleaseImages ();
		}

		public void ReleaseImages ()
		{
			for (var i = 0; i < sprites.Length; i++) {
				sprites [i] = null;
			}

			if (_image != null)
			{
				_image.sprite = null;
			}
		}
	}
}
