/*
 * Spawns a prefab under this object for the player tied to each activation, and removes it when
 * the activation ends or that player is destroyed. Each change of the sibling
 * SystemEffectActivator to a true result starts a wait for that userId's player to connect. The
 * value current at subscription is skipped. Switch drops the wait started by an earlier
 * activation, and TakeUntil ends it once the activator's state emits again. Every connection
 * spawns a fresh object with its own Liner and removal triggers.
 */
using UnityEngine;
using System;
using UniRx;
using UniRx.Triggers;
using Selririx.Framework;

namespace Selririx.Pocoran.Controller
{
		/// <summary>
		/// System effect activator を用いて、 spawn data に従ってオブジェクトを生成する
		/// </summary> 
		public class SpawnerDuringExistActivatedUser : CustomMonoBehaviour
		{
				[SerializeField] Vector3 spawnPosition;
				[SerializeField] Vector3 spawnScale = Vector3.one;
				[SerializeField] GameObject spawnPrefab;
				[SerializeField] float duration = 1;
		[SerializeField] float buffer;

				void Start ()
				{
			var activator = GetComponent<SystemEffectActivator> ();
						// is null check
						if (activator == null)
								return;

						activator.CurrentState
								.SkipLatestValueOnSubscribe ()
								.Where (x => x.result)
								.Select (x => Managers.Outing.OutingPlayerManager.OnPlayerConnectedAsObservable (x.userId).TakeUntil (activator.CurrentState.Skip(1)))
								.Switch ()
								.Subscribe (p => {
										var spawnObject = Instantiate (spawnPrefab);
										var t = spawnObject.transform;
										t.SetParent (this.transform);
										t.localPosition = spawnPosition;
										t.localScale = spawnScale;

					var liner = spawnObject.GetComponent<Liner> ();
										if (liner != null) {
												var target = p.manekinPlacementNode.transform;
						// The Liner starts moving toward the player's manekinPlacementNode only
						// after buffer seconds. AddTo binds the timer to spawnObject, so
						// destroying the object first cancels the pending move.
						Observable.Timer(TimeSpan.FromSeconds(buffer)).Subscribe(_=>liner.Invoke (target, duration, false)).AddTo(spawnObject);
										}

										// TRIGGER
						Observable.Merge (
							activator
								.CurrentState
								.Where (y => !y.result)
								.Select (_ => spawnObject),
							p.OnDestroyAsObservable ().Select(_=>spawnObject)
						)
										.Subscribe (s => {
						// Either trigger can remove this spawn: a false result from the activator
						// or the destruction of the player.
						if (liner != null)
							liner.Destroy ();

											if (s != null)
												Destroy (s);
										});
								});
				}
		}
}
