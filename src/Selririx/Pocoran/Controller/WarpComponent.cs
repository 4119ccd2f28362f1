/*
 * Moves the outing player to a warp area and back. With both warpObject and effectAnimation set,
 * an effect plays once the player can warp and a tap on warpObject starts the warp; otherwise the
 * warp starts by itself when CanWarp holds. While warped, a tap outside warpToArea and off any UI
 * jumps the player to a return position.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using Selririx.Framework;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Triggers;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

#endregion

namespace Selririx.Pocoran.Controller
{
	public class WarpComponent : Framework.CustomMonoBehaviour
	{
		[SerializeField]
		private float checkSpan = 0.8f;

		[SerializeField]
		private Collider2D warpObject;

		[SerializeField]
		private Animation effectAnimation;

		[SerializeField]
		private PlayingArea warpFromArea;

		[SerializeField]
		private PlayingArea warpToArea;

		[SerializeField]
		private Vector3[] sendPositions;

		[SerializeField]
		private Vector3[] returnPositions;

		[SerializeField]
		private int height;

		[SerializeField]
		private List<long> requiredItemIds;

		private IObservable<Vector3> onTapAreaAsObservable;

		private bool isWarped;

		public bool IsTapWarpMode { get { return warpObject != null && effectAnimation != null; }}

		public bool IsWarped { get { return isWarped; } }

		private void Start()
		{
			//タップでワープ
			if (IsTapWarpMode)
			{
				// Polls every checkSpan seconds; FirstOrDefault ends the poll after the effect has
				// played once.
				Observable.Interval(TimeSpan.FromSeconds(checkSpan))
					.Where(_=> OutingPlayerManager.Instance.PlayerController != null)
					.Where(_ => CanWarp())
					.FirstOrDefault()
					.Subscribe
					(
						_ =>
						{
							effectAnimation.Play();
						}
					)
					.AddTo(this);
				
				warpObject.OnPointerDownAsObservable().Where(_ => CanWarp())
					.Subscribe(_ => Warp());
			}
			else
			{
				Observable.Interval(TimeSpan.FromSeconds(checkSpan))
					.Where(_=> OutingPlayerManager.Instance.PlayerController != null)
					.Where(_ => CanWarp()).ThrottleFirst(TimeSpan.FromSeconds(3))
					.Subscribe(_ => Warp())
					.AddTo(this);
			}

			// Shared stream of world tap positions with z set to 0, produced only while isWarped
			// is set.
			this.onTapAreaAsObservable = Observable.EveryUpdate()
				.Where(_ => isWarped && Input.GetMouseButtonDown(0))
				.Select(_ =>
				{
					var mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
					return new Vector3(mousePos.x, mousePos.y, 0);
				}).Publish().RefCount() ;
		}

		private void Warp()
		{
			var player = OutingPlayerManager.Instance.PlayerController;

			// Set before jumping so CanWarp refuses further warps until the return tap clears it.
			isWarped = true;

			// The upper bound of Next is exclusive, so with three send positions the index is 0, 1
			// or 2.
			player.JumpSync(height, sendPositions[new System.Random().Next(0, sendPositions.Length)]);
			
			// The return tap is only listened for after the current jump animation's length has
			// passed.
			Observable.Timer(TimeSpan.FromSeconds(player.GetCurrentAnimationTime()))
				.Subscribe(_ =>
				{
					this.onTapAreaAsObservable.Where(pos => !UGUIUtil.IsPointerOverUIObject() && !this.warpToArea.IsInArea(pos)).FirstOrDefault().Subscribe(b =>
					{
						isWarped = false;
						player.JumpSync(0, returnPositions[new System.Random().Next(0, returnPositions.Length)]);
					});
				});
		}

		/// <summary>
		/// ワープ可能条件
		/// </summary>
		private bool CanWarp()
		{
			if (isWarped)
			{
				return false;
			}

			var player = OutingPlayerManager.Instance.PlayerController;

			if (warpFromArea != null)
			{
				if (!warpFromArea.IsInArea(player.Pivot.position))
				{
					return false;
				}
			}

			if (requiredItemIds == null || requiredItemIds.Count <= 0)
			{
				return true;
			}
			
			// Any outfit item whose id is in requiredItemIds allows the warp.
			var outfit = player.Outfit.items.Find(i => requiredItemIds.Contains(i.itemId));
			return outfit != null;
		}
	}
}
