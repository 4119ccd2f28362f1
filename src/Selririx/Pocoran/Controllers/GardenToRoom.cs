/*
 * Turns a polygon collider under this object into a click target that leaves the garden for a room
 * scene. GoOther and GoOwn each start a coroutine that waits for the collider, caches the brain
 * FSM, and subscribes to short clicks. A click acts only while the FSM is idle and switches it to
 * busy, so further clicks are ignored. It then asks the scene manager to load OtherRoom with the
 * host and territory ids, or Room with no parameters.
 */
using UnityEngine;
using System.Collections;
using Selririx.Framework;
using Selririx.Pocoran.Triggers;
using UniRx;
using Selririx.Pocoran.Managers;
using System.Collections.Generic;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Util;

namespace Selririx.Pocoran.Controllers
{
	public class GardenToRoom : CustomMonoBehaviour
	{
		PlayMakerFSM fsm;

		public void GoOther(long userId, long territoryId = -1)
		{
			StartCoroutine(InnerGoOther(userId, territoryId));
		}

		IEnumerator InnerGoOther(long userId, long territoryId)
		{
			// The collider may only appear in a child after this is called, so the coroutine polls
			// every frame until one exists.
			yield return new WaitUntil(() => GetComponentInChildren<PolygonCollider2D>() != null);

			var col2d = GetComponentInChildren<PolygonCollider2D>();

			if (fsm == null)
			{
				fsm = ColomeUtil.GetCurrentBrainFsm();
			}

			col2d.OnShortPointerClickAsObservable()
				.Where(_ => fsm != null && fsm.IsIdle())
				.Subscribe(_ =>
			{
				fsm.GoBusy();
				var param = new Dictionary<string, object>();
				param.Add("roomHostUserId", userId);
				param.Add("roomTerritoryId", territoryId);
				ApplicationMonoBehaviour<Selririx.Pocoran.Managers.SceneManager>.Instance.Load(SceneManager.SceneName.OtherRoom, param);
			});
		}

		public void GoOwn()
		{
			StartCoroutine(InnerGoOwn());
		}

		IEnumerator InnerGoOwn()
		{
			yield return new WaitUntil(() => GetComponentInChildren<PolygonCollider2D>() != null);

			var col2d = GetComponentInChildren<PolygonCollider2D>();

			if (fsm == null)
			{
				fsm = ColomeUtil.GetCurrentBrainFsm();
			}

			col2d.OnShortPointerClickAsObservable()
				.Where(_ => fsm != null && fsm.IsIdle())
				.Subscribe(_ =>
			{
				fsm.GoBusy();

				var param = new Dictionary<string, object>();

				ApplicationMonoBehaviour<Selririx.Pocoran.Managers.SceneManager>.Instance.Load(SceneManager.SceneName.Room, param);
			});
		}
	}
}
