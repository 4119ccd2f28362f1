/*
 * A singleton that owns the outing field's obstacles and taps. InitializeMap clears the obstacle
 * table and registers every NavMeshObstacle under the non-task object group by GameObject instance
 * id, waits one frame, then sets IsInit. The tap stream drops taps made before init or over UI,
 * turns the screen point into a world point with z 0, filters it and stores it for
 * MoveToTapPosition. The field uses x and y on screen while navigation uses x and z at a given
 * height, and the static helpers swap these axes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using Selririx.Framework;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Triggers;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// お出かけフィールドの地面. タップ位置を知らせ、移動の障害物を管理し、
	/// 画面(x, y)と経路探索(x, 高さ, y)の座標を変換する
	/// </summary>
	public class FieldMapController : SingletonMonoBehaviour<FieldMapController>
	{
		/// <summary>
		/// Keyed by GameObject instance id; static and runtime obstacles share this table.
		/// </summary>
		private readonly Dictionary<int, NavMeshObstacle> obstacles = new Dictionary<int, NavMeshObstacle>();
		private Vector3 tapPosition;

		public bool IsInit { get; private set; }

		/// <summary>フィールドの準備. 置き物の障害物を登録する</summary>
		public IEnumerator InitializeMap(string fieldName, FieldInitInfo fieldInitInfo, NonTaskObjectGroupController nonTaskObjectGroupController)
		{
			// Taps are ignored while the map is being initialized again.
			IsInit = false;
			obstacles.Clear();
			if (nonTaskObjectGroupController != null)
			{
				// The true argument includes inactive children.
				foreach (NavMeshObstacle obstacle in nonTaskObjectGroupController.GetComponentsInChildren<NavMeshObstacle>(true))
				{
					UpdateObstacle(obstacle.gameObject.GetInstanceID(), obstacle);
				}
			}
			// One frame passes before IsInit becomes true.
			yield return null;
			IsInit = true;
		}

		/// <summary>UI の上でない地面のタップ(ワールド座標). predicate を満たすものだけ</summary>
		public IObservable<Vector3> OnTapFieldAsObservable(Func<Vector3, bool> predicate)
		{
			// Do comes after the predicate, so only accepted taps replace tapPosition.
			return this.OnInputMouseClickAsObservable()
				.Where(_ => IsInit && !UGUIUtil.IsPointerOverUIObject())
				.Select(screen =>
				{
					Vector3 world = Camera.main.ScreenToWorldPoint(screen);
					// z is zeroed so that the result lies on the field plane and not at the camera
					// depth.
					world.z = 0f;
					return world;
				})
				.Where(predicate)
				.Do(world => tapPosition = world);
		}

		/// <summary>最後にタップした所へ自分のプレイヤーを動かす</summary>
		public void MoveToTapPosition()
		{
			// Uses the last accepted tap; before any tap it is the default zero vector.
			SingletonMonoBehaviour<OutingPlayerManager>.Instance.Move(tapPosition);
		}

		/// <summary>障害物を登録(置き換え)する. 登録した障害物を返す</summary>
		public NavMeshObstacle UpdateObstacle(int id, NavMeshObstacle obstacle)
		{
			// Replaces any obstacle already stored under the same id and enables the new one.
			obstacles[id] = obstacle;
			obstacle.enabled = true;
			return obstacle;
		}

		/// <summary>マップと一緒に置かれた障害物を外す. 地図の障害物と同じ表で持つ</summary>
		public void RemoveStaticObstacle(int id)
		{
			RemoveObstacle(id);
		}

		public void RemoveObstacle(int id)
		{
			NavMeshObstacle obstacle;
			// Unknown ids do nothing. A destroyed obstacle is dropped from the table without being
			// touched.
			if (obstacles.TryGetValue(id, out obstacle))
			{
				obstacles.Remove(id);
				if (obstacle != null)
				{
					obstacle.enabled = false;
				}
			}
		}

		/// <summary>画面の点を経路探索の点にする</summary>
		public static Vector3 WorldPointToNavAgentPoint(Vector3 worldPoint, float height)
		{
			// Example: world (3, 5, 0) at height 1 becomes (3, 1, 5).
			return new Vector3(worldPoint.x, height, worldPoint.y);
		}

		/// <summary>経路探索の点を画面の点にする</summary>
		public static Vector3 AgentPointToWorldPoint(Vector3 agentPoint)
		{
			// Example: (3, 1, 5) becomes (3, 5, 0); the height is dropped.
			return new Vector3(agentPoint.x, agentPoint.z, 0f);
		}
	}
}
