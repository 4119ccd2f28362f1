/*
 * Copies the parent's sorting layer, sorting order and GameObject layer onto this object every
 * frame, so it draws just above the parent. The values come from the parent Image's canvas, or
 * else from the parent Renderer. Unassigned references are looked up on this object and on its
 * parent.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
	public class ObjectLayerSynchronizer : MonoBehaviour
	{
		public Renderer selfRenderer;
		public Image selfImage;
		public Renderer targetRenderer;
		public Image targetImage;
		public int sortingOrderPlus = 1;

		public bool IsSelfInit { get { return this.selfImage != null || this.selfRenderer != null; } }
		public bool IsTargetInit { get { return this.targetImage != null || this.targetRenderer != null; } }

		private void Update()
		{
			//オブジェクト出現してからLayer同期するまでの時間稼ぎと、
			//頻繁に場所が変わる場合を捕らえるため毎フレーム同期する。
			this.Refresh();
		}
		//親のレイヤー情報を取得してSelf設定する
		public void Refresh()
		{
			if (this.IsSelfInit == false)
			{
				this.selfImage = this.GetComponent<Image>();
				this.selfRenderer = this.GetComponent<Renderer>();
			}
			if (this.IsTargetInit == false)
			{
				this.targetImage = this.transform.parent.GetComponent<Image>();
				this.targetRenderer = this.transform.parent.GetComponent<Renderer>();
			}
			if (this.IsTargetInit && this.IsSelfInit)
			{
				int layerID = -1;
				int sortingOrder = -1;
				int layer = -1;
				if (this.targetImage != null)
				{
					layerID = this.targetImage.canvas.sortingLayerID;
					sortingOrder = this.targetImage.canvas.sortingOrder;
					layer = this.targetImage.gameObject.layer;
				}
				else if (this.targetRenderer != null)
				{
					layerID = this.targetRenderer.sortingLayerID;
					sortingOrder = this.targetRenderer.sortingOrder;
					layer = this.targetRenderer.gameObject.layer;
				}
				// The layer stays -1, and nothing is copied, unless a target supplied values.
				if (layer >= 0)
				{
					// A self Image leaves sorting untouched; only the GameObject layer below is
					// copied for it.
					if (this.selfImage != null)
					{
						//こっちは今なし
					}
					else if (this.selfRenderer != null)
					{
						this.selfRenderer.sortingLayerID = layerID;
						// E.g. parent order 10 with sortingOrderPlus 1 gives 11.
						this.selfRenderer.sortingOrder = sortingOrder + this.sortingOrderPlus;
					}
					this.gameObject.layer = layer;
				}
			}
		}
	}
}
