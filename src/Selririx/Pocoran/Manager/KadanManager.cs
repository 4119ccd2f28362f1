/*
 * Handles player interaction with flower beds (Kadan): opening the seeding and watering popups,
 * collecting beds touched during one drag, and sending one server request for the whole drag.
 * Seeding, Watering and Harvest play their effect at once, record the bed in selectKadans and lock
 * actionStatus to a single action type. The per-frame subscription built in InnerInit sends the
 * request when the mouse button is released. These methods share actionStatus, selectSeed,
 * selectKadans and the running map. Initialzie or InitializeOther must finish before the popups
 * open, because ShowKadanPopup and ShowWateringPopup return early until isInit is true.
 */
using UnityEngine;
using System.Collections;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;
using System.Collections.Generic;
using Selririx.Pocoran;
using System;
using UnityEngine.EventSystems;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Triggers;
using Selririx.Framework;
using Selririx.Pocoran.Controllers;

namespace Selririx.Pocoran.Manager
{
	public class KadanManager : SingletonMonoBehaviour<KadanManager>
	{
		/// <summary>
		/// World-space distance above a bed at the default camera size, scaled by orthographicSize
		/// / DEFAULT_CAMERA_SIZE; at size 14 the factor is 2, giving an offset of 5.6.
		/// </summary>
		private static readonly float POPUP_OFFSET_FROM_KADAN = 2.8f;
		private static readonly float WATARING_POPUP_OFFSET_FROM_KADAN = 1.8f;
		private static readonly float DEFAULT_CAMERA_SIZE = 7f;
		/// <summary>
		/// Values for actionStatus; the string == compares by content, so these act as action tags.
		/// </summary>
		private static readonly string SEEDING = "seeding";
		private static readonly string WATERING = "watering";
		private static readonly string HARVEST = "harvest";

		
		public KadanPopup kadanPopup;

		public KadanWateringPopup kadanWateringPopup;

		public RectTransform popupRect;

		public Camera UICamera;
		public GameObject prefabEffectSowSeed;

		public GameObject prefabEffectWatering;

		public GameObject prefabKadanWateringDrop;

		public RectTransform harvestRect;

		public SoundManager wateringSound;

		public SoundManager sowSeedSound;

		public SoundManager harvestSound;

		public TimeBarPopup prefabTimeBarPopup;

		public RectTransform timerBarRect;

		public DiamondConfirmPopupController diamondConfirmPopupPrefab;

		/// <summary>
		/// Filled through Add; searched by GetTouched and RefreshKadan by ownedItemId.
		/// </summary>
		[SerializeField]
		public List<Kadan> kadans = new List<Kadan>();

		/// <summary>
		/// Seed prefabs keyed by seed item id, written in asset bundle load callbacks, so an entry
		/// can appear some time after its load starts.
		/// </summary>
		[SerializeField]
		public Dictionary<long, Seed> prefabSeedCacheMap = new Dictionary<long, Seed>();
		/// <summary>
		/// Instantiated popup, a UnityEngine.Object, so Unity's overloaded == makes it compare
		/// equal to null once destroyed; the show methods and InnerShowGardenVisitors rely on that.
		/// </summary>
		private KadanPopup openKadanPopup;

		private KadanWateringPopup openKadanWateringPopup;

		private TimeBarPopup timeBarPopup;

		/// <summary>
		/// ownedItemId mapped to true while the bed is queued in the current drag; isRunning treats
		/// a missing key as false, and finishAction clears the whole map.
		/// </summary>
		private Dictionary<long, bool> ownedItemIdAndRunningStatusMap = new Dictionary<long, bool> ();

		/// <summary>
		/// Beds gathered during the current drag; the mouse-up handler copies and empties it.
		/// </summary>
		private List<Kadan> selectKadans = new List<Kadan>();

		public bool isInit = false;

		private VisitorGroupController visitorGroupController;

		/// <summary>
		/// Null when no gesture is active; otherwise one of SEEDING, WATERING or HARVEST, so one
		/// drag cannot mix action types.
		/// </summary>
		private string actionStatus = null;

		/// <summary>
		/// Seed chosen by the first Seeding call of a drag; later calls with a different seed item
		/// id are rejected.
		/// </summary>
		private OwnedFlowerSeed selectSeed = null;

		private bool OwnedSeedDaoIsProcess = false;

		/// <summary>
		/// Clears both serialized collections so entries left from the inspector do not stay in
		/// them at start.
		/// </summary>
		public void Awake ()
		{
			this.kadans.Clear ();
			this.prefabSeedCacheMap.Clear ();
		}

		/// <summary>
		/// isInit becomes true at least one frame later, and only when ColomeUtil.IsMyScene passes.
		/// </summary>
		public void Initialzie (VisitorGroupController visitorGroupController = null)
		{
			this.visitorGroupController = visitorGroupController;
			this.StartCoroutine (this.InnerInit ());
		}

		public void InitializeOther (List<FlowerBed> otherFlowerBedList)
		{
			this.StartCoroutine (this.InnerInitOther (otherFlowerBedList));
		}

		private IEnumerator InnerInit ()
		{
			// Waits one frame before checking which scene is active.
			yield return null;
			if (!ColomeUtil.IsMyScene ()) {
				yield break;
			}

			// Starts loading the prefab of each owned seed not yet cached, so InnerSeeding usually
			// finds it ready.
			OwnedFlowerSeed[] ownedSeeds = Rdb.Instance.GetDataSync<OwnedFlowerSeed> (null).ToArray ();
			for (int i = 0, max = ownedSeeds.Length; i < max; i++) {
				long currentItemId = ownedSeeds [i].itemId;
				Seed prefabSeed = null;
				bool isCacheExists = this.prefabSeedCacheMap.ContainsKey (currentItemId);
				if (isCacheExists) {
					prefabSeed = this.prefabSeedCacheMap [currentItemId];
				} else {
					SingleAssetBundleManager.Instance.Load<GameObject>("seed" + currentItemId + "_prefab", false)
						.SubscribeWithState (currentItemId, (res, itemId) => {
						prefabSeed = res.GetComponent<Seed>();
						this.prefabSeedCacheMap [itemId] = prefabSeed;
					});
				}
			}

			// Commit point of a drag: fires on the frame the left button is released while at
			// least one bed is selected.
			this.UpdateAsObservable ()
				.Where (_ => this.selectKadans.Count > 0 && Input.GetMouseButtonUp (0))
				.Subscribe (_ => {
				// Undoes the camera lock set by the popup and harvest coroutines.
				CameraMoveManager.Instance.stopCameraMove = false;

				// The FSM stays busy until finishAction calls GoIdle, after either success or
				// failure.
				PlayMakerFSM fsm = ColomeUtil.GetCurrentBrainFsm ();
				fsm.GoBusy ();

				// Takes a snapshot and resets the shared state before the request, so a new drag
				// can begin while this one is still in flight.
				string status = this.actionStatus;
				OwnedFlowerSeed seed = this.selectSeed;
				List<Kadan> targetKadans = new List<Kadan> (this.selectKadans);
				List<long> ownedItemIds = new List<long> ();

				this.actionStatus = null;
				this.selectSeed = null;
				this.selectKadans.Clear ();
				//装置送信対象物にisStopIntervalをかける
				targetKadans.ForEach ((kadan) => {
					kadan.isStopKadanIntervalCheck = true;
					ownedItemIds.Add (kadan.ownedItemId);
				});

				// Shared tail for success and failure: lets the targeted beds resume their
				// interval checks and returns the FSM to idle.
				System.Action finishAction = () => {
					//送信して、成功したら装置送信対象物にisStopIntervalを外す
					ownedItemIdAndRunningStatusMap.Clear ();
					targetKadans.ForEach ((kadan) => {
						kadan.isStopKadanIntervalCheck = false;
					});
					fsm.GoIdle ();
				};

				// On failure each bed is refreshed from its own userFlowerBed, which writes it to
				// the local DB and redraws it, dropping the state the effects set before the
				// request.
				Action<Exception> exceptionHandler = (e) => {
					Debug.Log (status + " FAILED");
					//送信失敗
					targetKadans.ForEach ((kadan) => {
						RefreshKadan (kadan.userFlowerBed);
					});
					finishAction.Invoke ();
				};

				// Exactly one request per drag; only seeding also sends the seed item id, taken
				// from the snapshot seed.
				if (status == KadanManager.SEEDING) {
					FlowerBedSeedingResponseDao dao = new FlowerBedSeedingResponseDao ();
					dao.RequestSeeding (ownedItemIds, seed.itemId, response => {
						Debug.Log ("[FlowerBedSeedingResponseDao.Response]" + response);
						response.Execute ();
						finishAction.Invoke ();
					}, exceptionHandler);
				} else if (status == KadanManager.WATERING) {
					FlowerBedWateringResponseDao dao = new FlowerBedWateringResponseDao ();
					dao.RequestWatering (ownedItemIds, response => {
						Debug.Log ("[FlowerBedWateringResponseDao.Response]" + response);
						response.Execute ();
						finishAction.Invoke ();
					}, exceptionHandler);
				
				} else if (status == KadanManager.HARVEST) {
					FlowerBedHarvestResponseDao dao = new FlowerBedHarvestResponseDao ();
					dao.RequestHarvest (ownedItemIds, response => {
						Debug.Log ("[FlowerBedHarvestResponseDao.Response]" + response);
						response.Execute ();
						finishAction.Invoke ();
					}, exceptionHandler);
				}
			})
				.AddTo (this.gameObject);
			// Set only after the mouse-up subscription exists, so no selection can be made without
			// a handler to send it.
			this.isInit = true;
		}

		/// <summary>
		/// Used when viewing another garden: preloads the prefabs of the seeds planted in the given
		/// beds; isInit is set only when IsOthersScene passes.
		/// </summary>
		private IEnumerator InnerInitOther (List<FlowerBed> otherFlowerBedList)
		{
			yield return null;
			if (!ColomeUtil.IsOthersScene ()) {
				yield break;
			}
			otherFlowerBedList.ForEach ((i) => {
				long currentItemId = i.seedId;
				Seed prefabSeed = null;
				bool isCacheExists = this.prefabSeedCacheMap.ContainsKey (currentItemId);
				if (isCacheExists) {
					prefabSeed = this.prefabSeedCacheMap [currentItemId];
				} else {				
					SingleAssetBundleManager.Instance.Load<GameObject>("seed" + currentItemId + "_prefab", false)
						.Subscribe((res) => {
						prefabSeed = res.GetComponent<Seed>();
						// currentItemId is declared inside the ForEach lambda, so each callback
						// keeps its own id.
						this.prefabSeedCacheMap [currentItemId] = prefabSeed;
					});
				}
			});

			this.isInit = true;
		}

		/// <summary>
		/// Opens the seeding popup only after init, for a bed that can be seeded, that no popup
		/// already shows, and while no drag is in progress.
		/// </summary>
		public void ShowKadanPopup (Kadan kadan)
		{
			if (!this.isInit) {
				return;
			}
			if (!kadan.CanSeeding ()) {
				return;
			}
			if (openKadanPopup != null && kadan.ownedItemId == this.openKadanPopup.SelectedKadan.ownedItemId) {
				return;
			}
			if (openKadanWateringPopup != null && kadan.ownedItemId == this.openKadanWateringPopup.SelectedKadan.ownedItemId) {
				return;
			}
			if (this.actionStatus != null) {
				return;
			}
			this.StartCoroutine (this.InnerShowKadanPopup (kadan));
		}

		private IEnumerator InnerShowKadanPopup (Kadan kadan)
		{
			CameraMoveManager.Instance.stopCameraMove = true;

			this.openKadanPopup = Instantiate<KadanPopup> (this.kadanPopup);
			this.openKadanPopup.Init (kadan);
			// Waits for the popup's own initialization before adding it under popupRect, keeping
			// local layout (worldPositionStays false).
			yield return new WaitUntil (() => openKadanPopup.isInit == true);
			this.openKadanPopup.transform.SetParent (this.popupRect, false);
			this.openKadanPopup.transform.localScale = Vector3.one;

			// Pans the camera to a point above the bed; at camera size 3.5 the factor is 0.5 and
			// the offset 1.4.
			Vector3 kadanPos = kadan.gameObject.transform.position;
			var cameraSize = Camera.main.orthographicSize;
			float magnification = cameraSize / DEFAULT_CAMERA_SIZE;
			float offset = POPUP_OFFSET_FROM_KADAN * magnification;
			CameraMoveManager.Instance.Move (new Vector3 (kadanPos.x, kadanPos.y + offset, kadanPos.z), 1f);
		}

		public void ShowWateringPopup (Kadan kadan)
		{
			if (!isInit) {
				return;
			}
			if (!kadan.CanWatering ()) {
				return;
			}
			if (openKadanPopup != null && kadan.ownedItemId == this.openKadanPopup.SelectedKadan.ownedItemId) {
				return;
			}
			if (openKadanWateringPopup != null && kadan.ownedItemId == this.openKadanWateringPopup.SelectedKadan.ownedItemId) {
				return;
			}
			if (this.actionStatus != null) {
				return;
			}
			this.StartCoroutine (this.InnerShowWateringPopup (kadan));		
		}

		private IEnumerator InnerShowWateringPopup (Kadan kadan)
		{
			// Unlike the seeding popup, this waits one frame and does not wait for the popup's
			// isInit; the offset uses POPUP_OFFSET_FROM_KADAN.
			yield return null;

			CameraMoveManager.Instance.stopCameraMove = true;

			this.openKadanWateringPopup = Instantiate<KadanWateringPopup> (this.kadanWateringPopup);
			this.openKadanWateringPopup.Init (kadan);

			this.openKadanWateringPopup.transform.SetParent (this.popupRect, false);
			this.openKadanWateringPopup.transform.localScale = Vector3.one;

			Vector3 kadanPos = kadan.gameObject.transform.position;
			var cameraSize = Camera.main.orthographicSize;
			float magnification = cameraSize / DEFAULT_CAMERA_SIZE;
			float offset = POPUP_OFFSET_FROM_KADAN * magnification;
			CameraMoveManager.Instance.Move (new Vector3 (kadanPos.x, kadanPos.y + offset, kadanPos.z), 1f);
		}

		public  void  Add (Kadan kadan)
		{
			this.kadans.Add (kadan);
		}

		private bool isRunning (Kadan kadan)
		{
			if (this.ownedItemIdAndRunningStatusMap.ContainsKey (kadan.ownedItemId) == false) {
				return false;
			}
			return this.ownedItemIdAndRunningStatusMap [kadan.ownedItemId];
		}

		/// <summary>
		/// Adds a bed to a seeding drag; rejected if the bed is already queued, cannot be seeded,
		/// another action or seed is active, or the button's count is used up.
		/// </summary>
		public void Seeding (Kadan kadan, SeedButton seedButton)
		{
			if (this.isRunning (kadan)) {
				return;
			}
			if (!kadan.CanSeeding ()) {
				return;
			}
			if (this.actionStatus != null && this.actionStatus != KadanManager.SEEDING) {
				return;
			}
			if (this.selectSeed != null && this.selectSeed.itemId != seedButton.ownedSeed.itemId) {
				return;
			}
			if (seedButton.innerCounter <= 0) {
				return;
			}
			// innerCounter counts seeds left on the button during the drag: with 2 left, two beds
			// are accepted and a third returns here.
			seedButton.innerCounter--;
			this.ownedItemIdAndRunningStatusMap [kadan.ownedItemId] = true;
			this.actionStatus = KadanManager.SEEDING;
			this.selectKadans.Add (kadan);
			this.selectSeed = seedButton.ownedSeed;
			this.StartCoroutine (this.InnerSeeding (kadan, seedButton));
		}

		/// <summary>
		/// Shows the result before the server request; the request itself is sent on mouse-up.
		/// </summary>
		private IEnumerator InnerSeeding (Kadan kadan, SeedButton seedButton)
		{
			yield return null;
			Seed prefabSeed = null;
			bool isCacheExists = this.prefabSeedCacheMap.ContainsKey (seedButton.ownedSeed.itemId);
			if (isCacheExists) {
				prefabSeed = this.prefabSeedCacheMap [seedButton.ownedSeed.itemId];
			} else {
				long currentItemId = seedButton.ownedSeed.itemId;
				SingleAssetBundleManager.Instance.Load<GameObject>("seed" + currentItemId + "_prefab", false)
					.Subscribe((res) => {
					prefabSeed = res.GetComponent<Seed>();
					this.prefabSeedCacheMap [currentItemId] = prefabSeed;
				});
			}
			GameObject effectSowSeed = (GameObject)UnityEngine.Object.Instantiate (this.prefabEffectSowSeed, kadan.transform.position, Quaternion.identity);
			effectSowSeed.GetComponentInChildren<SpriteRenderer>().sprite =  seedButton.image.spriteImage.sprite;
			Animation animation = effectSowSeed.GetComponentInChildren<Animation> ();
			animation.Play ();

			if (this.sowSeedSound != null) {
				SoundManager insSowSeedSound = Instantiate<SoundManager>(this.sowSeedSound);
				insSowSeedSound.Play ();
				insSowSeedSound.DestroyOnFinish ();
			}

			// Waits for both the sow animation to end and the seed prefab to be cached, because a
			// load started above fills prefabSeed later.
			yield return new WaitUntil (() => animation.isPlaying == false && prefabSeed != null);
			TutorialStoryManager.Instance.ReceiveNormalStoryKey ("plant:" + seedButton.ownedSeed.itemId, null);
			kadan.SetSeeding (prefabSeed, this.prefabKadanWateringDrop);
		}

		/// <summary>
		/// Same queuing rules as Seeding without a seed or count check; also logs an analytics
		/// event with the bed's seed id.
		/// </summary>
		public  void  Watering (Kadan kadan, WateringButton btn)
		{
			if (this.isRunning (kadan)) {
				return;
			}
			if (!kadan.CanWatering ()) {
				return;
			}

			if (this.actionStatus != null && this.actionStatus != KadanManager.WATERING) {
				return;
			}
			this.ownedItemIdAndRunningStatusMap [kadan.ownedItemId] = true;
			this.actionStatus = KadanManager.WATERING;
			this.selectKadans.Add (kadan);
			this.StartCoroutine (this.InnerWatering (kadan));
			
			ColomeGAUtil.LogEventWithCustomDim(ColomeGAEvent.Category.Act.ToString(), ColomeGAEvent.Action.Watering.ToString(), kadan.userFlowerBed.seedId.ToString());
		}

		private IEnumerator InnerWatering (Kadan kadan)
		{
			GameObject effectWatering = (GameObject)UnityEngine.Object.Instantiate (this.prefabEffectWatering, kadan.transform.position, Quaternion.identity);

			ParticleSystem ps = effectWatering.GetComponentInChildren<ParticleSystem>();
			ps.Play();

			SoundManager ws = Instantiate<SoundManager>(this.wateringSound);
			ws.Play ();
			ws.DestroyOnFinish ();

			// The bed becomes watered only after the particle system stops playing.
			yield return new WaitUntil (() => ps.isPlaying == false);
			TutorialStoryManager.Instance.ReceiveNormalStoryKey ("watering:" + kadan.userFlowerBed.seedId, null);
			kadan.SetWatering ();
		}

		/// <summary>
		/// Unlike the other actions, harvesting is also blocked while either popup is open.
		/// </summary>
		public  void  Harvest (Kadan kadan)
		{
			if (this.isRunning (kadan)) {
				return;
			}
			if (!kadan.CanHarvest ()) {
				return;
			}
			if (this.openKadanPopup != null || this.openKadanWateringPopup != null) {
				return;
			}

			if (this.actionStatus != null && this.actionStatus != KadanManager.HARVEST) {
				return;
			}
			this.ownedItemIdAndRunningStatusMap [kadan.ownedItemId] = true;
			this.actionStatus = KadanManager.HARVEST;
			this.selectKadans.Add (kadan);
			this.StartCoroutine (this.InnerHarvest (kadan));
			Debug.Log("[収穫]");
			ColomeGAUtil.LogEventWithCustomDim(ColomeGAEvent.Category.Act.ToString(), ColomeGAEvent.Action.Harvest.ToString(), "ownedItemId:" + kadan.ownedItemId.ToString());
		}

		private IEnumerator InnerHarvest (Kadan kadan)
		{
			yield return null;
			CameraMoveManager.Instance.stopCameraMove = true;

			// Errors from spawning the collectible or playing the sound are only logged, so
			// SetHarvest below still runs.
			try {
				CollectibleManager.Instance.GetItem<ItemModelAvailable>(kadan.seed.transform.position, kadan.userFlowerBed.seedId, 1L, (System.Action)null);
				if (this.harvestSound != null) {
					SoundManager insHarvestSound = Instantiate<SoundManager>(this.harvestSound);
					insHarvestSound.Play ();
					insHarvestSound.DestroyOnFinish ();
				}
			} catch (Exception e) {
				Debug.logger.LogException (e);
			}

			kadan.SetHarvest ();
		}

		/// <summary>
		/// Works as a toggle: if a timer bar is already shown, this closes it and restores visitors
		/// instead of opening another.
		/// </summary>
		public void ShowTimerPopup (Kadan kadan, DateTime estimatedTime)
		{
			if (!kadan.CanShowTimer ()) {
				return;
			}
			if (this.timeBarPopup != null) {
				KadanManager.Instance.ShowGardenVisitors ();
				Destroy (this.timeBarPopup.gameObject);
				return;
			}

			this.InnerShowTimerPopup (kadan, estimatedTime);
		}

		private void InnerShowTimerPopup (Kadan kadan, DateTime estimatedTime)
		{
			FlowerBed[] flowerBeds = null;
			flowerBeds = Rdb.Instance.GetDataSync<FlowerBed> (null).ToArray ();
			// Defaults to the current managed time; replaced by StartAt of the local DB bed with
			// this ownedItemId, and the last match wins.
			DateTime startTime = DateTimeManager.Instance.GetManagedTime();
			for (int i = 0, max = flowerBeds.Length; i < max; i++) {
				if (flowerBeds [i].ownedIdentifiedItemId == kadan.ownedItemId) {
					startTime = flowerBeds [i].StartAt;
				}
			}
			this.timeBarPopup = (TimeBarPopup)UnityEngine.Object.Instantiate (this.prefabTimeBarPopup, Vector3.one, Quaternion.identity);
			RectTransform transform = this.timeBarPopup.transform;
			transform.anchoredPosition = Vector2.one;
			transform.SetParent (this.timerBarRect);
			transform.localScale = Vector3.one;
			// Places the bar at the pointer by converting screen to world with the main camera,
			// then world to canvas with UICamera.
			Vector3 worldPoint = Camera.main.ScreenToWorldPoint (Input.mousePosition);
			Vector2 canvasPos = UGUIUtil.WorldToCanvasPoint (this.timerBarRect, worldPoint, this.UICamera);
			transform.localPosition = canvasPos;
			this.timeBarPopup.Initialize (startTime, estimatedTime);

			// Closes on the first mouse-down not over UI; AddTo ties the subscription to the
			// popup's lifetime.
			this.OnInputMouseButtonDownAsObservable ()
				.Where (e => UGUIUtil.IsPointerOverUIObject () == false && this.timeBarPopup != null)
				.FirstOrDefault ()
				.Subscribe (_ => {
				KadanManager.Instance.ShowGardenVisitors ();
				Destroy (this.timeBarPopup.gameObject);
			})
				.AddTo (this.timeBarPopup.gameObject);

			// Promote flow: confirm the diamond cost, then request the promotion; on success store
			// the bed, refresh it and close the bar.
			this.timeBarPopup.OnPromteButtonClickObservable.Subscribe ((_) => {
				// 確認ダイアログ
				this.CreateDiamondConfirmPopup(kadan.ownedItemId, () => {
					FlowerBedPromoteResponseDao dao = new FlowerBedPromoteResponseDao ();
					dao.RequestPromote (kadan.ownedItemId, response => {
						
						long nowDemand = 0;
						// A null response or requirement only logs and leaves the bar open.
						if(response == null || response.requirement == null)
						{
							Debug.LogError("Kadan Promote Response is Null");
							return;
						}
						nowDemand = response.requirement.diamond;
						FlowerBed flowerBed = response.result.flowerBed;
						UserDataManager.Instance.SetFlowerBed (flowerBed);

						kadan.Refresh (flowerBed);

						// 表示してる成長バーを消す

						if (this.timeBarPopup != null) {
							KadanManager.Instance.ShowGardenVisitors ();
							Destroy (this.timeBarPopup.gameObject);
						}

					}, ex => {
						Debug.LogException(ex);
					});
				});
			});
		}

		/// <summary>
		/// Fetches the promotion requirement first, so the popup shows the current diamond cost;
		/// the last callback fetches again and rebuilds the popup.
		/// </summary>
		public void CreateDiamondConfirmPopup (long ownedIdentifiedItemId, Action onNext)
		{
			PromoteRequirmentDao dao = new PromoteRequirmentDao ();

			long ownedItemId = ownedIdentifiedItemId;
			System.Action<Requirement> successAction = requirment => {

				if(requirment == null)
				{
					Debug.LogError("Kadan Promote Requirment is Null");
					return;
				}

				DiamondConfirmPopupController popup = PopupManager.Instance.Create<DiamondConfirmPopupController> (diamondConfirmPopupPrefab);
				popup.SetInfo (requirment.diamond, onNext, () => {
					Debug.Log ("Kadan Promote Cancel");
				}, () => {
					this.CreateDiamondConfirmPopup(ownedIdentifiedItemId, onNext);
				});
			};

			// dcb is static and made on first use, so every instance shares one handler that only
			// logs.
			if (dcb == null) {
				dcb = (ex) => {
					Debug.LogException(ex);
				};
			}

			dao.GetResult (ownedItemId, successAction, dcb);
		}
		private static Action<Exception> dcb;

		/// <summary>
		/// Returns the first registered bed whose collider is the 2D raycast hit under the pointer,
		/// or null if none is hit.
		/// </summary>
		public Kadan GetTouched ()
		{
			for (int i = 0, max = this.kadans.Count; i < max; i++) {
				Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
				if (Physics2D.Raycast (ray.origin, ray.direction).collider == kadans [i].kadanCollider) {
					return kadans [i];
				}
			}
			return null;
		}

		/// <summary>
		/// Persists the bed, then redraws its Kadan; a Kadan with that ownedIdentifiedItemId must
		/// already have been added through Add.
		/// </summary>
		public void RefreshKadan (FlowerBed userFlowerBed)
		{
			Rdb.Instance.RegistrationDataAtLocalDB (userFlowerBed, true);
			Kadan kadan = this.kadans.Find ((Kadan obj) => obj.ownedItemId == userFlowerBed.ownedIdentifiedItemId);
			kadan.Refresh (userFlowerBed);
		}

		/// <summary>
		/// Replaces every FlowerBed row in the local DB with the array before refreshing each
		/// matching bed.
		/// </summary>
		public void RefreshKadan (FlowerBed[] array)
		{
			Rdb.Instance.DeleteAll<FlowerBed> ();
			Rdb.Instance.RegistrationDataAtLocalDB (array, false);
			for (int i = 0; i < array.Length; i++) {
				FlowerBed fb = array [i];
				Kadan kadan = this.kadans.Find ((obj) => obj.ownedItemId == fb.ownedIdentifiedItemId);
				kadan.Refresh (fb);
			}
		}

		/// <summary>
		/// Polls until the success callback sets response; the error callback only logs.
		/// </summary>
		private IEnumerator InnerPromote (Kadan kadan)
		{
			FlowerBedPromoteResponse response = null;
			FlowerBedPromoteResponseDao dao = new FlowerBedPromoteResponseDao ();
			dao.RequestPromote (kadan.ownedItemId, (res) => {
				response = res;
			}, (error) => {
				Debug.Log ("PROMOTE ERROR");
			});
			yield return new WaitUntil (() => response != null);
			FlowerBed flowerBed = response.result.flowerBed;
			UserDataManager.Instance.SetFlowerBed (flowerBed);
			kadan.Refresh (flowerBed);

			// 表示してる成長バーを消す
			if (this.timeBarPopup != null) {
				Destroy (this.timeBarPopup.gameObject);
			}
		}


		/// <summary>
		/// Deferred one frame, and skipped while either popup still exists, so visitors stay hidden
		/// behind an open popup.
		/// </summary>
		public void ShowGardenVisitors ()
		{
			this.StartCoroutine (this.InnerShowGardenVisitors ());
		}

		private IEnumerator InnerShowGardenVisitors ()
		{
			yield return null;
			if (this.openKadanPopup != null || this.openKadanWateringPopup != null) {
				yield break;
			}
			if (this.visitorGroupController != null) {
				this.visitorGroupController.ShowVisitors ();		
			}
		}

		public void HideGardenVisitors ()
		{
			if (this.visitorGroupController != null) {
				this.visitorGroupController.HideVisitors ();
			}
		}
	}
}
