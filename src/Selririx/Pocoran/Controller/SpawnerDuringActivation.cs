using UnityEngine;
using System;
using UniRx;
using UniRx.Triggers;
using Selririx.Framework;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Controller
{
		/// <summary>
		/// System effect activator を用いて、 spawn data に従ってオブジェクトを生成する
		/// </summary> 
		public class SpawnerDuringActivation : CustomMonoBehaviour
		{
				/// <summary>
				/// activator between activation to inactivation.
				/// </summary>
				[SerializeField] SystemEffectActivator activator;
				/// <summary>
				/// The position of the spawned.
				/// </summary>
				[SerializeField] Vector3 spawnPosition;
				/// <summary>
				/// The scale of the spawned.
				/// </summary>
				[SerializeField] Vector3 spawnScale = Vector3.one;
				/// <summary>
				/// The spawn.
				/// </summary>
				[SerializeField] GameObject spawnPrefab;
				/// <summary>
				/// The duration of the line side-way.
				/// </summary>
				[SerializeField] float duration = 1;
				/// <summary>
				/// The buffer of showing time.
				/// </summary>
				[SerializeField] float buffer;

				/// <summary>
				/// Holds at most one live instance, because Spawn destroys the previous one before
				/// making a new one.
				/// </summary>
				GameObject spawnedObject;
				Liner playerLiner;

				void Start ()
				{
						// null check
						if (activator == null)
								return;

						// Activator の Activationをサーチ → プレイヤーの Activationをサーチ → たどり着いたらStart → AtDestoryで消す
						activator.CurrentState
								.SkipLatestValueOnSubscribe ()
								.Where (x => x.result)
								.Do (_ => Spawn ())
								.SelectMany (x => Observable.Timer (TimeSpan.FromSeconds (buffer)).Select (_ => x))
								.Select (x => Managers.Outing.OutingPlayerManager.OnPlayerConnectedAsObservable (x.userId).TakeUntil (activator.CurrentState.Skip (1)))
								.Switch ()
								.Subscribe (p => {
										// The object may be gone before the buffer elapses or the
										// player connects. A destroyed Unity object compares equal
										// to null.
										if (spawnedObject == null)
												return;

										playerLiner = spawnedObject.GetComponent<Liner> ();
										if (playerLiner != null) {
												var t = p.manekinPlacementNode.transform;
												playerLiner.Invoke (t, duration, false);
												// Bound to the spawned instance, so this teardown
												// stops listening once that instance is destroyed.
												p.OnDestroyAsObservable ().Take (1).Subscribe (_ => Destroy ()).AddTo (spawnedObject);
										}
								});
				}

				void Spawn ()
				{
						if (spawnedObject != null)
								Destroy (spawnedObject);

						spawnedObject = Instantiate (spawnPrefab);
						Transform t = spawnedObject.transform;
						t.SetParent (this.transform);
						t.localPosition = spawnPosition;
						t.localScale = spawnScale;

						// Bound to the spawned instance so that a replaced instance no longer
						// reacts to deactivation.
						activator.CurrentState
								.Where (y => !y.result)
								.Subscribe (_ => Destroy ())
								.AddTo (spawnedObject);
				}

				/// <summary>
				/// Without arguments this is the local teardown. Destroy with an object argument is
				/// Unity's object destruction.
				/// </summary>
				void Destroy ()
				{
						if (playerLiner != null)
								playerLiner.Destroy ();

						// If the state is still active, rebuild the instance instead of only
						// removing it.
						if (activator.CurrentState.Value.result) {
								// カムフラ中にカムフラボタンを押し直したとき
								Spawn ();
						} else if (spawnedObject != null)
								Destroy (spawnedObject);
				}
		}
}
