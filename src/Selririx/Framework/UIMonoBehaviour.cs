/*
 * UI base component that exposes its transform as a RectTransform, cached after the first read.
 */
using UnityEngine;

namespace Selririx.Framework
{
	/// <summary>
	/// UI 部品の MonoBehaviour. transform は RectTransform で返す
	/// </summary>
	public class UIMonoBehaviour : CustomMonoBehaviour
	{
		private RectTransform cachedRectTransform;

		/// <summary>
		/// This hides rather than overrides, so through a Component or MonoBehaviour reference,
		/// transform still gives the plain Transform.
		/// </summary>
		public new RectTransform transform
		{
			get
			{
				if (cachedRectTransform == null)
				{
					cachedRectTransform = base.transform as RectTransform;
					if (cachedRectTransform == null)
					{
						cachedRectTransform = gameObject.AddComponent<RectTransform>();
					}
				}
				return cachedRectTransform;
			}
		}
	}
}
