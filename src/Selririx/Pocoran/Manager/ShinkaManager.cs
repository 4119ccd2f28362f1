/*
 * Runs an item evolution from start to finish. StartShinka puts the current brain FSM into busy,
 * attaches a looping sound and a start animation to the grid item, and asks the server to evolve
 * the item. On success it consumes the requirement locally and hands off to CompleteShinka.
 * CompleteShinka rewrites the item id, rebuilds and resends the room or garden records, swaps the
 * start effects for a completion sound and size-matched particles, and then returns the FSM to
 * idle. The _evolutionAnim and _evolutioningSound fields carry the instances StartShinka creates
 * over to CompleteShinka, or to StartShinka's own failure branch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Selririx.Framework;
using Selririx.Pocoran.Brains;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;
using UnityEngine;
using Selririx.Pocoran.Managers;
using UniLinq;
using Selririx.Pocoran;
namespace Selririx.Pocoran.Manager
{
	public class ShinkaManager : ApplicationMonoBehaviour<ShinkaManager>
	{
		public GameObject prefabShinkaStartAnimation;

		public GameObject[] prefabShinkaStart;

		public GameObject[] prefabShinkaCompleteParticles;

		public SoundManager evolutioningSound;

		public SoundManager evolutionCompletionSound ;


		GameObject _evolutionAnim;
		SoundManager _evolutioningSound;
		SoundManager _evolutionCompletionSound;

		/// <summary>
		/// </summary>
		/// <returns>The shinka.</returns>
		/// <param name="gridItemController">Grid item controller.</param>
		public IEnumerator StartShinka (GridItemController gridItemController)
		{
			// The FSM is fetched once so that the same instance set busy here is set idle on the
			// failure path. On success, CompleteShinka fetches it again for the same purpose.
			var fsm = ColomeUtil.GetCurrentBrainFsm ();

			fsm.GoBusy();

			//--------------------------

			if(evolutioningSound != null){
				_evolutioningSound = Instantiate (evolutioningSound);
				_evolutioningSound.transform.SetParent (gridItemController.transform);
				_evolutioningSound.Play ();
				_evolutioningSound.DestroyOnFinish ();
			}

			_evolutionAnim = Instantiate (prefabShinkaStartAnimation, gridItemController.transform.position, Quaternion.identity);
			_evolutionAnim.transform.SetParent (gridItemController.transform);
			_evolutionAnim.name = "evolutionAnim";

			bool complete = false;

			ItemEvolveResponse evolveResponse = null;
			ItemEvolveResponseDao dao = new ItemEvolveResponseDao ();
			// Both callbacks set complete, so the wait below ends on success and on error alike.
			// evolveResponse stays null only when the error callback ran, and the requirement is
			// consumed locally only on success.
			dao.RequestEvolve (gridItemController.gridItem, (res) => {
				evolveResponse = res;
				evolveResponse.requirement.ConsumeDiamondAndCandy();
				evolveResponse.requirement.ConsumeCommodityItems();
				complete = true;
			}, (error) => {
				complete = true;
				Debug.Log (error);
			});

			yield return new WaitUntil (() => complete);

			if (evolveResponse != null) {
				// Yielding the nested coroutine keeps StartShinka running until CompleteShinka has
				// finished, particle wait included.
				yield return CompleteShinka (gridItemController, evolveResponse.result);
			} else {
				// Failure path: the start effects are destroyed here and the FSM goes back to
				// idle, because CompleteShinka never runs.
				Destroy (_evolutionAnim);
				Destroy (_evolutioningSound);

				fsm.GoIdle ();
			}
		}


		IEnumerator CompleteShinka (GridItemController gridItemController, ItemEvolutionResult evolutionResult)
		{
			ColomeUtil.GetCurrentBrainFsm ().GoBusy ();

			//--------------------------

			var item = OwnedItemManager.Instance.GetIdentifiedItemById (evolutionResult.ownedIdentifiedItem.id);
			if (item != null) {
				item.itemId = evolutionResult.ownedIdentifiedItem.itemId;
			}

			// Only the first grid item whose owned id matches gets the new itemId, after which the
			// loop stops. The same list is then converted and stored below.
			var userGridItems = GetGridItems ();
			for (int i = 0; i < userGridItems.Count; i++) {
				if (userGridItems [i].ownedIdentifiedItemId == evolutionResult.ownedIdentifiedItem.id) {
					userGridItems [i].itemId = evolutionResult.ownedIdentifiedItem.itemId;
					break;
				}
			}

			Vector3 effectPos = gridItemController.transform.position;
			// Position and particle index are read now, before the waits and the edit-controller
			// Change call below, and are used after them.
			int particleIndex = GetParticleSizeIndex (gridItemController);

			bool isUpdateDaoComplete = false;
			Rdb rdb = Rdb.Instance;
			// isUpdateDaoComplete is set only by the update-request callbacks in this branch and
			// the GardenEdit branch. The wait at the end depends on one of them having run.
			if (ColomeUtil.IsScene (SceneManager.SceneName.RoomEdit)) {
				var userRooms = ConvertToRoom (userGridItems);

				// The tween sequence runs alongside the server request. After two tiny delays it
				// replaces every UserRoom row with the rebuilt list, refreshes user data, changes
				// the edited item to the new itemId, reinitialises the brain, and finally shows
				// the alert. The wait below tracks only the request, not this sequence.
				DOTween.Sequence ()
				    .AppendInterval (0.001f)
				    .Append (DOVirtual.DelayedCall (0.001f, () => {
					rdb.DeleteAll<UserRoom> ();
					rdb.InsertDataAll (userRooms);
				}))
				    .AppendCallback (() => {
					UserDataManager.Instance.RefreshRoom ();
					RoomEditBrain.Instance.interiorGroupEditController.Change (gridItemController, evolutionResult.ownedIdentifiedItem.itemId);
					InteriorItemBrain.Instance.ReInitialize ();
				})
				    .OnComplete (() => {
					AlertManager.Instance.ShowAlert (AlertManager.AlertMessage.EVOLVED, false);
				});

				var roomUpdate = new UserRoomUpdateDao ();

				// Success and error both set the flag, so a failed room update still lets the
				// evolution finish.
				roomUpdate.Request (userRooms.ToArray (),
					(_) => {
					Debug.Log ("完了" + userGridItems.Count);
					isUpdateDaoComplete = true;
				}, (error) => {
					isUpdateDaoComplete = true;
				});

			} else if (ColomeUtil.IsScene (SceneManager.SceneName.GardenEdit)) {
				var userGarden = ConvertToGarden (userGridItems);

				DOTween.Sequence ()
				    .AppendInterval (0.001f)
				    .Append (DOVirtual.DelayedCall (0.001f, () => {
					rdb.DeleteAll<UserGarden> ();
					rdb.InsertDataAll (userGarden);
				}))
				    .AppendCallback (() => {
					UserDataManager.Instance.RefreshGarden ();
					GardenEditBrain.Instance.gardenGroupEditController.Change (gridItemController, evolutionResult.ownedIdentifiedItem.itemId);
					GardenItemBrain.Instance.ReInitialize ();
				})
				    .OnComplete (() => {
					AlertManager.Instance.ShowAlert (AlertManager.AlertMessage.EVOLVED, false);
				});

				var gardenUpdate = new UserGardenUpdateDao ();
				// The garden update is sent under the island with the smallest territoryId;
				// GetDefaultTerritoryId provides it.
				gardenUpdate.Request (GetDefaultTerritoryId (),
					userGarden.ToArray (), 
					(_) => {
					Debug.Log ("完了" + userGridItems.Count);
					isUpdateDaoComplete = true;
				}, (error)=>{
					Debug.Log ("完了" + userGridItems.Count);
					Debug.Log ("ERROR");
					isUpdateDaoComplete = true;
				});
			}

			yield return new WaitUntil (() => isUpdateDaoComplete);

			// These instances were created in StartShinka and are removed only once the server
			// update has answered.
			if (_evolutionAnim != null) {
				Destroy (_evolutionAnim.gameObject);
			}

			if (_evolutioningSound != null) {
				Destroy (_evolutioningSound.gameObject);
			}

			if (evolutionCompletionSound != null) {
				_evolutionCompletionSound = Instantiate (evolutionCompletionSound);
				_evolutionCompletionSound.Play ();
				_evolutionCompletionSound.DestroyOnFinish ();
			}

			// particleIndex is 0, 1 or 2, so the array needs an entry at each index that the item
			// sizes in use can produce.
			var go = Instantiate (prefabShinkaCompleteParticles[particleIndex], effectPos, Quaternion.identity);

			ParticleSystem ps = go.GetComponentInChildren<ParticleSystem> ();
			ps.Play ();

			// The FSM stays busy until the first child particle system stops playing.
			yield return new WaitUntil (() => !ps.isPlaying);

			ColomeUtil.GetCurrentBrainFsm ().GoIdle ();

			// チュートリアルがウォッチされたかを読み出し
			var isShinkaTutorialEnd = false;
			// The first delegate asks the tutorial for the story key "evolution:" plus the item
			// id. The second delegate tells IdleTaskManager the task is done once that request's
			// callback sets the flag.
			IdleTaskManager.AddAction (() => {
				TutorialStoryManager.Instance.ReceiveNormalStoryKey ("evolution:" + gridItemController.gridItem.itemId, () => {
					isShinkaTutorialEnd = true;
				});
			}, () => isShinkaTutorialEnd, IdleTaskManager.Priority.StartUp);
        }


		/// <summary>
		/// </summary>
		/// <returns>The particle size index.</returns>
		/// <param name="gridItemController">Grid item controller.</param>
		int GetParticleSizeIndex (GridItemController gridItemController)
		{
			// XX17-6925
			// パーティクルの生成位置がルームスケールに対して不自然になる現象を修正
			// ルームのサイズに基づき、参照するパーティクルのインデックスを決める
			var master = gridItemController.gridItem.GetMaster ();
			// Footprint size is the larger of depth and width. For example, 2x3 gives 3 and index
			// 1, 1x1 gives index 0, and 4x2 gives 4 and index 2.
			var depth = master.territoryModel.depth;
			var width = master.territoryModel.width;

			var size = Mathf.Max (depth, width);

			// 1x1 
			if (size <= 1) {
				return 0;
			}
			
			// 3x3
			if (size <= 3) {
				return 1;
			}

			// 5x5
			return 2;
		}

		/// <summary>
		/// </summary>
		/// <returns>The grid items.</returns>
		List<GridItem> GetGridItems ()
		{
			// Room and garden scenes read from different UserDataManager sources. Any other scene
			// returns this empty list.
			var results = new List<GridItem> ();

			if (ColomeUtil.IsScene (SceneManager.SceneName.Room)
				||
				ColomeUtil.IsScene (SceneManager.SceneName.RoomEdit)
				||
				ColomeUtil.IsScene (SceneManager.SceneName.OtherRoom)) {
				
				UserDataManager.Instance.GetRoom ()
					.ForEach (each => {
						results.Add (each);
					});
		
				return results;
			}

			if (ColomeUtil.IsScene (SceneManager.SceneName.Garden) 
				|| 
				ColomeUtil.IsScene (SceneManager.SceneName.GardenEdit) 
				||
				ColomeUtil.IsScene (SceneManager.SceneName.OtherGarden)) {

				UserDataManager.Instance.GetGarden ()
					.ForEach (each => {
						results.Add (each);
					});

				return results;
			}

			return results;

		}


		/// <summary>
		/// </summary>
		/// <returns>The room.</returns>
		/// <param name="gridItems">Grid items.</param>
		List<UserRoom> ConvertToRoom (List<GridItem> gridItems)
		{
			// Each element is cast as it is copied, so callers pass this only the list
			// GetGridItems built for the matching room scene.
			var items = new List<UserRoom> ();
			gridItems.ForEach (each => {
				items.Add ((UserRoom)each);
			});

			return items;
		}

		/// <summary>
		/// </summary>
		/// <returns>The garden.</returns>
		/// <param name="gridItems">Grid items.</param>
		List<UserGarden> ConvertToGarden (List<GridItem> gridItems)
		{
			// Same copy-and-cast as ConvertToRoom, used for the GardenEdit branch.
			var items = new List<UserGarden> ();
			gridItems.ForEach (each => {
				items.Add ((UserGarden)each);
			});

			return items;
		}

		/// <summary>
		/// </summary>
		/// <returns>The default territory identifier.</returns>
		long GetDefaultTerritoryId ()
		{
			// Picks the smallest territoryId among the user's islands.
			List<UserIsland> island = UserDataManager.Instance.GetIsland ();
			return island.Min (i => i.territoryId);
		}
	}
}
