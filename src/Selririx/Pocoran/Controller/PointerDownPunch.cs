/*
 * Plays a short scale punch on this object when it is pressed, listening to either renderer
 * presses or UI pointer-down events depending on useRenderer.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UniRx;
using Selririx.Framework;
using Selririx.Pocoran.Triggers;
using Tween = DG.Tweening.Tween;

namespace Selririx.Pocoran.Controller
{
	public class PointerDownPunch : CustomMonoBehaviour
	{
		[SerializeField] bool useRenderer = false;
		
		Tweener punchTweener;
		
		[SerializeField] Vector3 punch = new Vector3(0.2f, 0.2f);
		[SerializeField] float punchDuration = 0.5f;
		
		void Start()
		{
			if (useRenderer)
			{
				renderer.OnRendererDownAsObservable().Subscribe(_ =>
				{
					Punch();
				});
			}
			else
			{
				this.OnPointerDownAsObservable().Subscribe(_ =>
				{
					Punch();
				});
			}
		}
		
		void Punch()
		{
			// A press while a punch is still playing is ignored, so punches never stack on top of
			// each other.
			if (punchTweener == null || !punchTweener.IsPlaying())
			{
				punchTweener = transform.DOPunchScale(punch, punchDuration);
			}
		}
	}
}
