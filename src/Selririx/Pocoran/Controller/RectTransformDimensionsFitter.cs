/*
 * Resizes this UI element to follow a target RectTransform. Whenever the target's dimensions
 * change, its size plus padding is clamped to optional min and max bounds. The result is written
 * to this element's sizeDelta on both axes or on only one.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using Selririx.Framework;
using Selririx.Pocoran.Triggers;

namespace Selririx.Pocoran.Controller
{
	public class RectTransformDimensionsFitter : UIMonoBehaviour
	{
		[SerializeField]
		private RectTransform targetTransform;
		
		[SerializeField] Vector2 padding;
		[SerializeField] FittableOption fittableOption;
		
		[SerializeField] bool isSetMin;
		[SerializeField] Vector2 min;
		
		[SerializeField] bool isSetMax;
		[SerializeField] Vector2 max;
		
		public RectTransform TargetTransform
		{
			get
			{
				// If nothing was assigned, the first RectTransform below this object is looked up
				// once and cached.
				return this.targetTransform ?? (this.targetTransform = FindChildRectTransform());
			}
		}

		private RectTransform FindChildRectTransform()
		{
			// GetComponentsInChildren also returns this object's own RectTransform, which the
			// check skips; deeper descendants count too.
			foreach (var rt in GetComponentsInChildren<RectTransform>())
			{
				if (rt != transform)
				{
					return rt;
				}
			}
			return null;
		}

		public FittableOption FittableOption
		{
			get { return fittableOption; }
			set { fittableOption = value; }
		}
		
		void Start()
		{
			// 親のUIオブジェクトのサイズを子と同期させる
			TargetTransform.OnRectTransformDimensionsChangeAsObservable().SubscribeWithState2(transform, TargetTransform, (_, t1, t2) =>
			{
				// Example: a 100x40 target with padding (20,10) gives 120x50; a min of (150,0)
				// raises the width to 150. Max is applied after min, so max wins if the two
				// conflict.
				var size = t2.rect.size + padding;
				var width = size.x;
				var height = size.y;
				
				if (isSetMin)
				{
					if (min.x > width)
					{
						width = min.x;
					}

					if (min.y > height)
					{
						height = min.y;
					}
				}

				if (isSetMax)
				{
					if (max.x < width)
					{
						width = max.x;
					}

					if (max.y < height)
					{
						height = max.y;
					}
				}
				
				// WidthOnly and HeightOnly keep the other axis of the current size; an unknown
				// option throws.
				switch (fittableOption)
				{
					case FittableOption.None:
						t1.sizeDelta = new Vector2(width, height);
						return;
						
					case FittableOption.WidthOnly:
						t1.sizeDelta = new Vector2(width, t1.sizeDelta.y);
						return;
						
					case FittableOption.HeightOnly:
						t1.sizeDelta = new Vector2(t1.sizeDelta.x, height);
						return;
						
					default:
						throw new ArgumentOutOfRangeException();
				}
			});
		}
	}
}
