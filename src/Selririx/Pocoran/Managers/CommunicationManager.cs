/*
 * Makes walking characters that stand near each other react. Targets are registered one by one or
 * as a list, and RegisterCommunication starts a 3-second loop. Each tick it asks
 * GetUsersByEachDistance for pairs within 2 isometric cells, picks one pair at random, turns the
 * two to face each other and plays "Glad". A pair is identified by a code built from its members'
 * sorted instance IDs, and once a code has reacted it is skipped until Clear empties the record.
 */
using System;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Utils;
using UniRx;
using UnityEngine;
using UniRx.Triggers;

using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Selririx.Pocoran.Managers
{
	public class CommunicationManager : SingletonMonoBehaviour<CommunicationManager>
	{
		private List<string> _alreadyCommunicatedGroupCode = new List<string>();
		private List<GridWalkController> _players = new List<GridWalkController>();

		public void Clear()
		{
			_players.Clear();
			_alreadyCommunicatedGroupCode.Clear();
		}

		/// <summary>
		/// 共通部屋デバッグ用
		/// </summary>
		public void AddTarget(GridWalkController player)
		{
			// The add is handed to CoroutineCommon.WaitForCondition with a check on sk and
			// isReady, so a player may join _players some time after this call returns.
			CoroutineCommon.WaitForCondition(() => player.sk != null && player.isReady, () =>
			{
				_players.Add(player);
			});
		}

		public void DeleteTarget(GridWalkController player)
		{
			if (_players.Contains(player))
			{
				_players.Remove(player);
			}
		}

		/// <summary>
		/// 共通部屋用
		/// </summary>
		public void RegisterTarget(List<GridWalkController> players)
		{
			// Replaces the target set rather than extending it; a null or empty list leaves the
			// set empty.
			_players.Clear();

			if (players.IsNullOrEmpty())
			{
				return;
			}

			players.ForEach(p =>
			{
				AddTarget(p);
			});
		}

		/// <summary>
		/// Each call starts its own interval subscription, and ticks are skipped while no targets
		/// are registered.
		/// </summary>
		public void RegisterCommunication()
		{
			// データフローの生成
			Observable.Interval(TimeSpan.FromSeconds(3))
				.Where(a => _players.Count > 0)
				.Select(_ => GetUsersByEachDistance(_players, 2))
				.Subscribe(nearGroupList =>
				{
					if (!nearGroupList.IsNullOrEmpty())
					{
						var randomIndex = Random.Range(0, nearGroupList.Count);
						// ランダムにグループを抽選して喜怒哀楽を表示
						var item = nearGroupList[randomIndex];

						item.ExecuteAnimationOnce("Glad", true);

						// 会話済みリストに追加
						_alreadyCommunicatedGroupCode.Add(item._groupCode);
					}
				});
		}

		/// <summary>
		/// 縦横distance内にいるコントローラーを検索
		/// 座標を換算式で合わせるだけなのであらかじめマスずれ data-jp.xmlを修正しておく
		/// </summary>
		public List<NearGroup> GetUsersByEachDistance(List<GridWalkController> players, int distanceOffset)
		{
			var nearGroupList = new List<NearGroup>();
			for (int i = 0; i < players.Count; i++)
			{
				if (players[i] == null)
				{
					continue;
				}

				if (RendouItemManager.Instance.IsInMotion(players[i]))
				{
					continue;
				}

				var p1Pos = players[i].gameObject.transform.position;
				var p1IsometricPos = IsometricUtil.WorldToIsometricPoint(p1Pos);

				for (int j = 0; j < players.Count; j++)
				{
					if (players[j] == null || players[i] == players[j])
					{
						continue;
					}

					var p2Pos = players[j].gameObject.transform.position;
					var p2IsometricPos = IsometricUtil.WorldToIsometricPoint(p2Pos);

					var disX = Mathf.Abs(p1IsometricPos.x - p2IsometricPos.x);
					var disY = Mathf.Abs(p1IsometricPos.y - p2IsometricPos.y);
					// マスでとるから縦横角度は関係ないっぽい。。。縦横or斜めということ
					var maxDis = Mathf.Max(disX, disY);

					// Distance is the larger of the two cell offsets, so with distanceOffset 2 a
					// pair at (0,0) and (2,1) counts as near, while (0,0) and (3,0) does not.
					if (maxDis <= distanceOffset)
					{
						// NearGroup sorts its members before building the code, so visiting the
						// same two players as (i,j) and later as (j,i) gives one code, and the
						// Find below keeps a single entry.
						var nearGroup = new NearGroup(players[i], players[j]);

						//すでに喜怒哀楽チェック済みリストにあったらスキップ
						var code = nearGroup._groupCode;
						if (_alreadyCommunicatedGroupCode.Contains(code))
						{
							continue;
						}
						// 最終的に対象物にいたかどうか
						var result = nearGroupList.Find((e) =>
						{
							return e._groupCode == nearGroup._groupCode;
						});

						// すでに登録されている組合せを既に登録されないようにしている
						if (result == null)
						{
							nearGroupList.AddIfNotExists(nearGroup);
						}
					}
				}
			}

			return nearGroupList;
		}

		/// <summary>
		/// Two or more walkers treated as one reacting group, identified by a code that does not
		/// depend on argument order.
		/// </summary>
		public class NearGroup
		{
			public List<GridWalkController> _gridWalkControllers = new List<GridWalkController>();
			public string _groupCode;

			public NearGroup(params GridWalkController[] gridWalks)
			{
				var gridWalkLists = gridWalks.ToList();
				_groupCode = GetCode(gridWalks);
				_gridWalkControllers.Clear();
				_gridWalkControllers = gridWalkLists;
			}

			public void ExecuteAnimationOnce(string actionName, bool isFaceToFace)
			{
				//お見つめ合うか
				if (_gridWalkControllers.Count == 2)
				{
					// Only an exact pair turns to face each other; after that every member gets
					// the animation, with false passed as the last argument.
					if (isFaceToFace)
					{
						var p1 = _gridWalkControllers[0];
						var p2 = _gridWalkControllers[1];

						p1.Turn(p2.CurrentPosition);
						p2.Turn(p1.CurrentPosition);
					}
				}
				_gridWalkControllers.ForEach(e =>
				{
					SpineCustomExtensions.SetAnimation(e.sk, actionName, false);
				});
			}

			private string GetCode(GridWalkController[] gridWalks)
			{
				var gridWalkLists = gridWalks.ToList();

				// Sorting by instance ID makes the code independent of order; for IDs 150 and -200
				// the code is "-200-150-" either way, trailing dash included.
				gridWalkLists.Sort((x, y) =>
				{
					return x.GetInstanceID() - y.GetInstanceID();
				});

				var tmpCode = string.Empty;
				gridWalkLists.ForEach(e =>
				{
					tmpCode += e.GetInstanceID().ToString();
					tmpCode += "-";
				});
				return tmpCode;
			}
		}
	}
}
