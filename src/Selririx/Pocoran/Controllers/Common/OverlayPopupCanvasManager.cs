/*
 * Top-level canvas made per popup. CreateCanvas builds one from a Resources prefab, or a bare
 * object if the prefab is missing, and puts it on the ui_high sorting layer. SetChild places the
 * popup in the container, and Destroy removes the canvas with everything in it.
 */
using UnityEngine;
using Selririx.Framework;

namespace Selririx.Pocoran.Controllers.Common
{
	/// <summary>
	/// ポップアップ一枚ごとに作る最前面のキャンバス. 自分のカバーを持ち、ポップアップを閉じると一緒に消える
	/// </summary>
	public class OverlayPopupCanvasManager : UIMonoBehaviour
	{
		public const string Path = "Prefabs/Common/OverlayPopupCanvas";

		public Canvas canvas;
		public UIOverlayPopupCoverController overlayPopupCoverController;
		public RectTransform container;

		public Canvas Canvas
		{
			get { return canvas; }
		}

		/// <summary>キャンバスを一つ作る</summary>
		public static OverlayPopupCanvasManager CreateCanvas()
		{
			// Without the prefab the fallback object has no canvas or container set, so sorting
			// changes are skipped and children go directly under it.
			var prefab = Resources.Load<OverlayPopupCanvasManager>(Path);
			OverlayPopupCanvasManager manager = prefab != null
				? Instantiate(prefab)
				: new GameObject("OverlayPopupCanvas", typeof(RectTransform)).AddComponent<OverlayPopupCanvasManager>();
			// Every created canvas starts on the ui_high sorting layer.
			manager.ChangeSortingLayer("ui_high");
			return manager;
		}

		/// <summary>描画の層を変える</summary>
		public void ChangeSortingLayer(string sortingLayerName)
		{
			if (canvas != null)
			{
				canvas.sortingLayerName = sortingLayerName;
			}
		}

		/// <summary>子(ポップアップ)を置く</summary>
		public void SetChild(GameObject child)
		{
			// SetParent without false keeps the child's world position.
			child.transform.SetParent(container != null ? (Transform)container : transform);
		}

		/// <summary>キャンバスごと消す</summary>
		public void Destroy()
		{
			// Removes this object and all its children at the end of the frame.
			Destroy(gameObject);
		}
	}
}
