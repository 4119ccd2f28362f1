using System;
using System.Collections.Generic;
using System.Linq;
using Selririx.Framework;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controllers.Common {
	/// <summary>
	/// UIPagenation.
	/// </summary>
	public class UIPagenation : UIMonoBehaviour {
		/// <summary>
		/// 全てのPagenation
		/// </summary>
		/// <value>The pagenations.</value>
		public List<Image> Pagenations { get; set; }

		/// <summary>
		/// The location.
		/// </summary>
		public RectTransform location;

		/// <summary>
		/// The selected image.
		/// </summary>
		public Sprite selectedImage;

		/// <summary>
		/// The normal image.
		/// </summary>
		public Sprite normalImage;

		/// <summary>
		/// The pagenation prefab.
		/// </summary>
		public Image pagenationPrefab;

		/// <summary>
		/// Create the specified num.
		/// </summary>
		public void Create(int num) {
			// Replaces the list, so num of zero or less leaves it empty and ChangePage then does
			// nothing.
			Pagenations = new List<Image>();
			for (var i = 0; i < num; i++) {
				var img = Instantiate(pagenationPrefab);
				img.transform.SetParent(location);
				// SetParent keeps the world scale by default, so the local scale is reset to 1
				// under the new parent.
				img.transform.localScale = Vector3.one;
				Pagenations.Add(img);
			}
		}

		/// <summary>
		/// ページによって画像変える
		/// </summary>
		public void ChangePage(int page) {
			// A page out of range, or a call before Create, changes nothing.
			if (Pagenations == null || page < 0 || Pagenations.Count <= page) {
				return;
			}

			var selected = Pagenations[page];
			selected.sprite = selectedImage;

			// Every other indicator gets the normal image, so exactly one shows as selected.
			Pagenations.Where((p, i) => i != page).ToList().ForEach((img) => {
				img.sprite = normalImage;
			});
		}
	}
}
