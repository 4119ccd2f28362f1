/*
 * Spawns raid boss objects at their scheduled times and keeps each one in sync with the server by
 * polling. Initialize must run first, because it creates the tap subject and the polling DAO that
 * the other methods use. Each boss is loaded from its asset bundle, checked once with the server,
 * instantiated unless already achieved, and then polled on its own interval. A tap moves the
 * player to the raid and stores it for TryAddCount and IsExist.
 */
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Manager;
using System;
using UniRx;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Controller
{
	public class RaidGroupController : CustomMonoBehaviour 
	{
		RaidPollingDao raidPollingDao;

		Subject<RaidBaseController> onTapRaid;

		RaidBaseController tapedRaid;

		/// <summary>
		/// Initialize the specified raidBosses.
		/// </summary>
		/// <param name="raidBosses">Raid bosses.</param>
		public void Initialize(RaidBoss[] raidBosses)
		{
			onTapRaid = new Subject<RaidBaseController> ();
			raidPollingDao = new RaidPollingDao ();
			DateTime now = DateTimeManager.Instance.GetManagedTime();
			// Bosses already past disappearingAt are dropped, and the rest wait appearingAt minus
			// now. For example, a boss appearing at 10:05 when now is 10:00 spawns after five
			// minutes.
			raidBosses.ToObservable().Where(x => {return x.disappearingAt >= now;}).SelectMany(x=>{return Observable.Timer(x.appearingAt-now).Select(_=>{return x;});}).Subscribe(x =>
				{
					Instantiate(x);
				}).AddTo(gameObject);	
		}

		public void MoveToRaid(RaidBaseController tapedRaid)
		{
			this.tapedRaid = tapedRaid;
			var playerCtr = Selririx.Framework.SingletonMonoBehaviour<Managers.Outing.OutingPlayerManager>.Instance.PlayerController;
			playerCtr.MoveToSync (tapedRaid.GetPlayerMovingPosition (playerCtr.CurrentPosition));
		}

		public void TryAddCount(System.Action<bool> onCompleted)
		{
			// tapedRaid is only set by MoveToRaid, so a raid must have been chosen before this is
			// called.
			tapedRaid.TryAddCount (onCompleted, Selririx.Framework.SingletonMonoBehaviour<Managers.Outing.OutingPlayerManager>.Instance.PlayerController.CurrentPosition);
		}

		public bool IsExist()
		{
			return tapedRaid != null && tapedRaid.Status.Value == "exists";
		}

		public IObservable<RaidBaseController> OnTapRaidAsObservable(Func<RaidBaseController,bool> predicate)
		{
			// Before Initialize there is no subject, so callers get an empty stream that never
			// sees taps.
			if (onTapRaid == null) 
			{
				return Observable.Empty<RaidBaseController>();
			}
			return onTapRaid.Where (predicate).Do (x => 
				{
					MoveToRaid(x);	
				});
		}

		private void Instantiate(RaidBoss raidBossInfo)
		{
			// load prefab
			Managers.SingleAssetBundleManager.Instance.Load<GameObject>(
				raidBossInfo.bundleId + "_prefab", false
			).Subscribe(prefabRaidObj => 
				{
					// request to instance id
					raidPollingDao.SendByApiUtil(raidBossInfo.instanceId, 0, (response) => { 
						// The first request reports a count of 0. Raids the server already marks
						// as achieved are never spawned or polled.
						if(response.result.status != "achieved")
						{
							// init 
							var raidInstance = GameObject.Instantiate(prefabRaidObj).GetComponent<RaidBaseController>();
							raidInstance.Initialize(raidBossInfo);
							raidInstance.UpdateState(response.result);
							// Routes this raid's taps into the shared subject that
							// OnTapRaidAsObservable filters.
							raidInstance.OnTapAsObservable.Subscribe(onTapRaid);
							// polling 
							SetPollingObserver(raidBossInfo, raidInstance);
						}
					});

				}).AddTo(gameObject);			
		}

		private void SetPollingObserver(RaidBoss raidBossInfo,RaidBaseController raidInstance)
		{
			// Polling ends once Status is anything other than "exists", or when the raid's
			// GameObject is destroyed.
			Observable.Interval (TimeSpan.FromSeconds (raidBossInfo.pollingSpan))
				.TakeUntil (raidInstance.Status.Where (x => {return x != "exists";})).Subscribe (_ => 
					{
						raidPollingDao.SendByApiUtil (raidInstance.Id, raidInstance.GetAndResetPollingCount (), (response) => 
							{
								#region 通信成功後の処理
								var result = response.result;
								// A null result skips both the rewards and the state update.
								if(result != null)
								{
									// 進捗報酬
									if(result.statusGain != null)
									{
										Selririx.Framework.SingletonMonoBehaviour<Managers.CollectibleManager>.Instance.
										GetStatusGain(transform.position, result.statusGain);
									}
									// アイテムリザルト
									if (result.itemId != 0) 
									{
										Selririx.Framework.SingletonMonoBehaviour<Managers.CollectibleManager>.Instance.
										GetItemToPresent<ItemModel>(raidInstance.transform.position,result.itemId,1,playGetSound:true);
									}
									raidInstance.UpdateState (result);
								}
								#endregion
							});
					}).AddTo (raidInstance.gameObject);
		}
	}
}
