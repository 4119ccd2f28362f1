/*
 * Runs a matching spot. Every checkSpan seconds, if the local player stands still in the matching
 * area wearing a required item, it counts other players who meet the same conditions. When at
 * least matchingCount of them do, it jumps the local player to a random send position. After that
 * jump, taps outside the stage and matching areas let the player jump back out once they have
 * reached an edge of the stage area. The inside flag blocks new checks while the player is warped
 * and gates tap input.
 */
using Selririx.Framework;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
public class MatchingObjectController : CustomMonoBehaviour
{
	[SerializeField]
	private PlayingArea matchingArea;
	[SerializeField]
	private PlayingArea stageArea;
	[SerializeField]
	private PlayingArea eventArea;
	[SerializeField]
	private List<long> requiredItemIds;
	[SerializeField]
	private int matchingCount;
	[SerializeField]
	private Vector3[] sendPositions;
	[SerializeField]
	private int height;
	[SerializeField]
	private float escapeDistance;
	[SerializeField]
	private float edgeSpan = 0.35f;
	[SerializeField]
	private float checkSpan = 0.8f;
	/// <summary>
	/// A shared tap stream of world points with z forced to 0. It emits only while inside is true
	/// and is built once in Start.
	/// </summary>
	private IObservable<Vector3> onTapAreaAsObservable;
	private List<LinearEquationFactors> linearEquationList;
	/// <summary>
	/// Set to true by Warp and back to false by the escape jump. While true, the periodic check is
	/// suppressed and taps are accepted.
	/// </summary>
	private bool inside;
	private void Start()
	{
		(from _ in (from _ in Observable.Interval(TimeSpan.FromSeconds((double)this.checkSpan))
		where this.IsInMatchingArea(OutingPlayerManager.Instance.PlayerController) && !this.inside
		select _).Where((long _) => this.HasRequiredItem(OutingPlayerManager.Instance.PlayerController.Outfit))
		where !OutingPlayerManager.Instance.PlayerController.IsMoving
		select _).Subscribe(delegate(long _)
		{
			// Only other players are counted here, because the local player was already checked by
			// the filters above.
			int num = 0;
			using (List<OutingPlayerController>.Enumerator enumerator = OutingPlayerManager.Instance.OtherPlayerControllers.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					OutingPlayerController current = enumerator.Current;
					if (!current.IsMoving && this.IsInMatchingArea(current) && this.HasRequiredItem(current.Outfit))
					{
						num++;
					}
				}
			}
			if (num >= this.matchingCount)
			{
				AlertManager.Instance.ShowAlert("マッチング成功！", false);
				this.Warp();
			}
		}).AddTo(base.gameObject);
		this.onTapAreaAsObservable = (from _ in Observable.EveryUpdate()
		where this.inside && Input.GetMouseButtonDown(0)
		select _ into __
		select Camera.main.ScreenToWorldPoint(Input.mousePosition) into v
		select new Vector3(v.x, v.y, 0f)).Publish<Vector3>().RefCount<Vector3>();
	}
	private void Warp()
	{
		OutingPlayerController player = OutingPlayerManager.Instance.PlayerController;
		this.inside = true;
		// Picks a random index in [0, sendPositions.Length), using a new Random on every call.
		player.JumpSync(this.height, this.sendPositions[new System.Random().Next(0, this.sendPositions.Length)]);
		if (this.linearEquationList == null)
		{
			// The stage edge lines are built on the first warp and reused by IsArrivedEdge.
			this.linearEquationList = this.stageArea.CreateEquations();
		}
		// Waits for the jump animation time first. Each valid tap then waits for the next move
		// end, and is abandoned if another tap comes first. Only the first move end that lands
		// near an edge triggers the escape.
		Observable.Timer(TimeSpan.FromSeconds((double)player.GetCurrentAnimationTime())).Subscribe(delegate(long _)
		{
			(from p in (from p in this.onTapAreaAsObservable
			where !UGUIUtil.IsPointerOverUIObject() && this.CanEscape(p)
			select p).SelectMany((Vector3 p) => from __ in player.OnMoveEndAsObservable.TakeUntil(this.onTapAreaAsObservable)
			select p)
			where this.IsArrivedEdge(player.CurrentPosition)
			select p).FirstOrDefault<Vector3>().Subscribe(delegate(Vector3 p)
			{
				Vector3 currentPosition = player.CurrentPosition;
				// Jumps escapeDistance units from the current position toward the tap. For
				// example, a tap 3 units to the right with escapeDistance 2 lands 2 units to the
				// right.
				player.JumpSync(0, Vector3.Normalize(p - currentPosition) * this.escapeDistance + currentPosition);
				this.inside = false;
			});
		});
	}
	private bool CanEscape(Vector3 pos)
	{
		// A tap counts as an escape point only when it lies outside both the stage area and the
		// matching area.
		bool flag = !this.stageArea.IsInArea(pos) && !this.matchingArea.IsInArea(pos);
		if (!flag)
		{
			Debug.Log(string.Concat(new object[]
			{
				"離脱可能な場所をタップした場合",
				this.stageArea.IsInArea(pos),
				" / ",
				this.eventArea.IsInArea(pos)
			}));
			return false;
		}
		return true;
	}
	private bool HasRequiredItem(UserOutfit outfit)
	{
		if (outfit == null)
		{
			return false;
		}
		UserOutfitData userOutfitData = outfit.items.Find((UserOutfitData i) => this.requiredItemIds.Contains(i.itemId));
		// True when any item id in the outfit appears in requiredItemIds.
		return !(userOutfitData == null);
	}
	private bool IsInMatchingArea(OutingPlayerController controller)
	{
		return !(controller == null) && this.matchingArea.IsInArea(controller.Pivot.position);
	}
	/// <summary>
	/// True when the player is within edgeSpan of any stage edge line. It is false before Warp has
	/// built the lines.
	/// </summary>
	private bool IsArrivedEdge(Vector3 playerPos)
	{
		if (this.linearEquationList == null)
		{
			return false;
		}
		foreach (LinearEquationFactors current in this.linearEquationList)
		{
			if (current.GetDistance(playerPos) < this.edgeSpan)
			{
				return true;
			}
		}
		return false;
	}
}
