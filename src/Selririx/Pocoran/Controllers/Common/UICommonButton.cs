/*
 * A common button that can be placed in a scene or built in code by Create, then arranged with
 * chainable setters that each return the same button. Create builds the object tree by hand: a
 * RectTransform root with a Button and an Image, plus a child Label with a Text. onClick and
 * OnClickCallBack both read or replace the action from the generic base, which Click runs.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controllers.Common
{
	/// <summary>
	/// 共通ボタン. シーンに置くほか、Create/HeaderButton でコードから作って並べられる
	/// </summary>
	public class UICommonButton : UIButtonBase<UICommonButton>
	{
		/// <summary>ボタンの色</summary>
		public enum ButtonColor
		{
			HEADER,
			BACK
		}

		/// <summary>親の中での置き方</summary>
		public enum ButtonLayout
		{
			CENTER,
			LEFT_TOP
		}

		public Text txtLabel;
		public ButtonColor color;

		/// <summary>文言キー key のボタンを作る</summary>
		public static UICommonButton Create(ButtonColor color, string key)
		{
			var go = new GameObject("Button_" + key, typeof(RectTransform));
			var button = go.AddComponent<UICommonButton>();
			button.color = color;
			button.btn = go.AddComponent<Button>();
			button.imgButton = go.AddComponent<Image>();
			var label = new GameObject("Label", typeof(RectTransform));
			label.transform.SetParent(go.transform, false);
			button.txtLabel = label.AddComponent<Text>();
			// The key itself is shown as the label text; no lookup is done here.
			button.txtLabel.text = key;
			return button;
		}

		/// <summary>ヘッダーのボタンを作る</summary>
		public static UICommonButton HeaderButton(string key)
		{
			return Create(ButtonColor.HEADER, key);
		}

		/// <summary>押された時のアクション</summary>
		public Action<UICommonButton> onClick
		{
			get { return action; }
			set { action = value; }
		}

		/// <summary>押せる状態にする. applySortingOrder なら自分の Canvas で手前に描く</summary>
		public void Initialize(bool applySortingOrder = false)
		{
			if (btn != null)
			{
				btn.interactable = true;
			}
			if (applySortingOrder)
			{
				// GetComponentInParent on the parent also checks the parent itself, so the nearest
				// enclosing Canvas is used. With no parent, the base order is 0.
				var parentCanvas = transform.parent != null ? transform.parent.GetComponentInParent<Canvas>() : null;
				var canvas = GetComponent<Canvas>();
				if (canvas == null)
				{
					canvas = gameObject.AddComponent<Canvas>();
				}
				canvas.overrideSorting = true;
				// Draws one step above that canvas: a parent canvas with sortingOrder 5 gives 6,
				// and no parent canvas gives 1.
				canvas.sortingOrder = (parentCanvas != null ? parentCanvas.sortingOrder : 0) + 1;
				// A nested Canvas with its own sorting needs its own GraphicRaycaster to receive
				// clicks, so one is added when missing.
				if (GetComponent<GraphicRaycaster>() == null)
				{
					gameObject.AddComponent<GraphicRaycaster>();
				}
			}
		}

		public UICommonButton OnClickCallBack(Action<UICommonButton> action)
		{
			// Replaces any earlier action instead of adding to it.
			this.action = action;
			return this;
		}

		/// <summary>parent の子にする</summary>
		public UICommonButton OnInitialize(Transform parent)
		{
			// worldPositionStays false keeps the local layout instead of keeping the world
			// position, and the scale is forced to 1.
			transform.SetParent(parent, false);
			transform.localScale = Vector3.one;
			return this;
		}

		public UICommonButton OnShow()
		{
			gameObject.SetActive(true);
			return this;
		}

		public UICommonButton OffShow()
		{
			gameObject.SetActive(false);
			return this;
		}

		public UICommonButton OnPivot(float x, float y)
		{
			transform.pivot = new Vector2(x, y);
			return this;
		}

		public UICommonButton SetLayout(ButtonLayout layout)
		{
			// Both anchors get the same point, so anchoredPosition becomes an offset from the
			// top-left corner for LEFT_TOP and from the centre for CENTER.
			Vector2 anchor = layout == ButtonLayout.LEFT_TOP ? new Vector2(0f, 1f) : new Vector2(0.5f, 0.5f);
			transform.anchorMin = anchor;
			transform.anchorMax = anchor;
			return this;
		}

		/// <summary>アンカーからの横の余白</summary>
		public UICommonButton SetLayoutMarginX(float margin)
		{
			Vector2 position = transform.anchoredPosition;
			position.x = margin;
			transform.anchoredPosition = position;
			return this;
		}

		/// <summary>アンカーからの縦の余白(下向き)</summary>
		public UICommonButton SetLayoutMarginY(float margin)
		{
			Vector2 position = transform.anchoredPosition;
			// Negated so that a positive margin moves the button down: a margin of 20 gives
			// anchoredPosition.y of -20, which is 20 units below a LEFT_TOP anchor.
			position.y = -margin;
			transform.anchoredPosition = position;
			return this;
		}
	}
}
