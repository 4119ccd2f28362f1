/*
 * Builds and hands out the manekin controllers: one player, one profile, a pair of sub copies and
 * a list of others. Check is the entry point. It loads the manekin_parts asset bundle, reads the
 * atlas and skeleton text from it, and initializes the player and profile controllers from that
 * text. It then fills the others list with copies of the profile controller. The Get methods hand
 * a controller to a callback once it reports IsInit, the isChecking flag keeps Check and
 * ResetManekinOther from overlapping, and Collect returns the parts of every held controller.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using UniRx;
using System;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Manager
{
	
	public class ManekinManager : ApplicationMonoBehaviour<ManekinManager>
	{
		/// <summary>
		/// Priority key under which this manager's messages and end are reported to the
		/// ProgressContext.
		/// </summary>
		private const int PROGRESS_PRIORITY = 50;
		public const int LOW_PERFORMANCE_MANEKIN_COUNT = 5;
		public const int HIGH_PERFORMANCE_MANEKIN_COUNT = 9;
		public const string AssetBundleName = "manekin_parts";
		public const string AtlasTextName = "manekin.atlas";
		public const string JsonTextName = "manekin.skel";
		public const string OldJsonTextName = "manekin";

		/// <summary>
		/// Neither the count nor the flag below is read in this class.
		/// </summary>
		public int temporarilyReducedMaxCount = 0;
		public bool isTemporarilyReduceManekinEnabled = false;
		public new Transform container;

		private TextAsset defaultAtlasText;
		private TextAsset defaultJsonText;
		private Material _material;

		public ManekinController player;
		public ManekinController profileManekin;

		public ManekinController playerSub;
		public ManekinController profileSub;
		public bool isOtherInit;
		public bool isCreatingManekin;

		private bool isChecking = false;
		
		/// <summary>
		/// Target size of the others list; starts at 9 and is replaced only by ResetManekinOther
		/// taking RevMaxCount.
		/// </summary>
		private int maxCount = HIGH_PERFORMANCE_MANEKIN_COUNT;

		public static int MaxCount {
			get{
				return Instance.maxCount;
			}
		}

		/// <summary>
		/// Pending replacement for maxCount; 0 means none. CreateOthers compares it with MaxCount
		/// and ResetManekinOther applies it and sets it back to 0.
		/// </summary>
		public int RevMaxCount {
			get;
			set;
		}

		public List<ManekinController> others = new List<ManekinController>();

		void Awake()
		{
			// The built-in default sprite material is shared by every controller created or copied
			// here.
			_material = Resources.GetBuiltinResource<Material>("Sprites-Default.mat");
		}

		private bool IsDefaultTextInit()
		{
			// True only when both text assets are loaded, the server master data is ready and it
			// reports a matching hash for the manekin bundle; otherwise CreatePlayer downloads the
			// bundle again.
			if (defaultAtlasText != null && defaultJsonText != null && ServerMasterManager.Instance.IsInit() && ServerMasterManager.Instance.CheckBundleHash(AssetBundleName))
			{
				return true;
			} 
			return false;
		}

		public bool IsPlayerInit()
		{
			return player != null && player.IsInit();
		}

		public bool IsOthersInit()
		{
			// Requires exactly MaxCount entries, so after a count change this is false until the
			// list is resized; the result is also cached in isOtherInit.
			isOtherInit = others.Count == MaxCount && others.TrueForAll (a => a.IsInit ());
			return isOtherInit;
		}

		public bool IsProfileManekinInit()
		{
			return profileManekin != null && profileManekin.IsInit();
		}

		public bool IsSubManekinInit()
		{
			return playerSub != null && playerSub.IsInit() && profileSub != null && profileSub.IsInit();
		}

		/// <summary>
		/// まねきん人形を回収して、パーツをPOOLに戻す
		/// </summary>
		public void Collect()
		{
			if (player != null)
			{
				// Every held controller gets Return, including ones that were never initialized.
				player.Return();
			}
			if (profileManekin != null)
			{
				profileManekin.Return();
			}
			foreach(var a in others)
			{
				a.Return();
			}
			if (playerSub != null)
			{
				playerSub.Return();
			}
			if (profileSub != null)
			{
				profileSub.Return();
			}
		}

		/// <summary>
		/// 他から参照されているかいないかに関わらず回収する
		/// </summary>
		public void ForceCollect()
		{
			if (player != null)
			{
				// Marks every held controller as returnable first, so that each Return call made
				// by Collect sees the flag set.
				player.isReturnable = true;
			}
			if (profileManekin != null)
			{
				profileManekin.isReturnable = true;
			}
			foreach(var a in others)
			{
				a.isReturnable = true;
			}
			if (playerSub != null)
			{
				playerSub.isReturnable = true;
			}
			if (profileSub != null)
			{
				profileSub.isReturnable = true;
			}
			Collect();
		}

		/// <summary>
		/// プレイヤーのManekinController取得
		/// </summary>
		/// <param name="onCompleteAction">On complete action.</param>
		public void GetPlayerManekin (Action<ManekinController> onCompleteAction)
		{
			// The temporary GameObject only owns the subscription through AddTo; destroying it
			// after the callback disposes the subscription.
			GameObject gameObject = new GameObject();
			var pm = Observable
				.FromCoroutine<ManekinController>((observer) => InnerGetPlayerManekin (observer))
					.Subscribe ((a) => {
					if (onCompleteAction != null)
					{
						onCompleteAction.Invoke (a);
					}

					Destroy (gameObject);
				})
					.AddTo (gameObject);
		}

		/// <summary>
		/// プレイヤーのManekinController取得
		/// </summary>
		/// <param name="observer">Observer.</param>
		private IEnumerator InnerGetPlayerManekin(IObserver<ManekinController> observer)
		{
			if (!IsPlayerInit())
			{
				// Waits across frames until the player controller exists and reports IsInit.
				yield return new WaitUntil (IsPlayerInit);
			}

			observer.OnNext (player);
			observer.OnCompleted ();
		}

		/// <summary>
		/// プロフィール用ManekinController取得
		/// </summary>
		/// <param name="onCompleteAction">On complete action.</param>
		public void GetProfileManekin (Action<ManekinController> onCompleteAction)
		{
			if (IsProfileManekinInit())
			{
				// Ready: the callback runs synchronously, before this method returns; otherwise it
				// runs later from the coroutine.
				onCompleteAction.Invoke (profileManekin);
			} else {
				StartCoroutine (InnerGetProfileManekin (onCompleteAction));
			}
		}

		/// <summary>
		/// プロフィール用ManekinController取得
		/// </summary>
		/// <param name="onCompleteAction">On complete action.</param>
		private IEnumerator InnerGetProfileManekin (Action<ManekinController> onCompleteAction)
		{
			yield return new WaitUntil (IsProfileManekinInit);

			onCompleteAction.Invoke (profileManekin);
		}

		public void GetOtherPlayerManekin(Action<ManekinController> onCompleteAction, bool waitUntil = true)
		{
			GameObject gameObject = new GameObject();
			// Runs as a UniRx micro-coroutine; the inner routine polls with bare null yields.
			var pm = Observable
				.FromMicroCoroutine<ManekinController>((observer) => InnerGetOtherPlayerManekin (observer, waitUntil))
					.Subscribe ((a) => {
					if (onCompleteAction != null)
					{
						onCompleteAction.Invoke (a);
					}

					Destroy (gameObject);
				})
					.AddTo (gameObject);
		}

		public ManekinController GetOtherPlayerManekin()
		{
			// Returns the first initialized controller whose Used is false, or null when every one
			// is busy or not ready.
			return others.Find (a => a.IsInit () && !a.Used ());
		}

		private IEnumerator InnerGetOtherPlayerManekin(IObserver<ManekinController> observer, bool waitUntil = true)
		{
			// The others are built from these texts, so nothing is searched until both are loaded.
			while(defaultAtlasText == null || defaultJsonText == null)
			{
				yield return null;
			}

			var controller = others.Find (a => a.IsInit() && !a.Used ());

			if (controller == null) {
				// Rechecks every three frames. With waitUntil false the loop stops after one pass,
				// and if still no controller is free, no value is emitted, the callback is not
				// called and the holder GameObject stays.
				while (others.TrueForAll (a => !a.IsInit () || a.Used ())) {
					yield return null;
					yield return null;
					yield return null;
					if (!waitUntil) {
						break;
					}
				}
				controller = others.Find (a => a.IsInit () && !a.Used ());
			}

			if (controller != null) {
				observer.OnNext (controller);
				observer.OnCompleted ();
			}
		}

		public void Check(Action<Exception> onError
			, ProgressContext progress
			, bool isPlayerOnly = false)
		{
			// A second Check while one is running returns at once, and its onError is never
			// called.
			if (isChecking) {
				return;
			}
			isChecking = true;
			if (progress == null) {
				progress = new ProgressContext (_=>{});
			}
			if (onError == null) {
				onError = (e) => {
					Debug.LogError (e);
				};
			}

			// Shared completion: ends this manager's progress entry and allows the next Check.
			System.Action onComplete = () => {
				progress.EndProgress(PROGRESS_PRIORITY);
				isChecking = false;
			};

			if(isPlayerOnly) {
				StartCoroutine(CreatePlayer(onComplete, onError, progress));
			} else {
				CreateOthers(onComplete, onError, progress);
			}
		}

		private IEnumerator CreatePlayer(Action onComplete
			, Action<Exception> onError
			, ProgressContext progress)
		{
			// Texts already loaded and valid: only waits for the player and skips the download.
			if (IsDefaultTextInit ()) {
				yield return new WaitUntil(IsPlayerInit);
				onComplete.Call();
				yield break;
			}
			yield return new WaitUntil(()=>{
				return ServerMasterManager.Instance.IsInit();
			});

			progress.SetProgressMessage(PROGRESS_PRIORITY, "アバター情報をダウンロード中");
			SimpleAssetBundleManager.Instance.Load (AssetBundleName)
				.Subscribe ((_) => {
					progress.SetProgressMessage(PROGRESS_PRIORITY, "アバター情報を適用中");
					AssetBundleStorage.Instance.AddExcept (AssetBundleName);
					var bundle = SimpleAssetBundleManager.Instance.GetBundleInfo (AssetBundleName);
					defaultAtlasText = bundle.GetFile<TextAsset> (AtlasTextName);
					defaultJsonText = bundle.GetFile<TextAsset> (JsonTextName);
					// A bundle without the "manekin.skel" entry falls back to the asset named
					// "manekin".
					if (defaultJsonText == null) {
						defaultJsonText = bundle.GetFile<TextAsset> (OldJsonTextName);
					}
					// The bundle is removed from the manager right after both texts are read; only
					// the TextAsset references are kept.
					SimpleAssetBundleManager.Instance.Remove (AssetBundleName);

					StartCoroutine(CreatePlayerManekin (endCallback: onComplete));
					// Player and profile creation start together; onComplete waits only for the
					// player, and CreateOthersManekin waits for the profile itself.
					StartCoroutine(CreateProfileManekin ());
				}, (e) => {
					// On failure only the flag is cleared; progress.EndProgress is not called.
					isChecking = false;
					onError(e);
				});
		}

		private void CreateOthers(Action onComplete
			, Action<Exception> onError
			, ProgressContext progress)
		{
			//まねきんの読込が終わっていないなら終わるまで待つ(他も生成)
			if (!IsPlayerInit())
			{
				// Player not ready: the others are chained after CreatePlayer finishes, so one
				// Check builds everything.
				StartCoroutine(CreatePlayer(()=>{
					progress.SetProgressMessage(PROGRESS_PRIORITY, "アバター情報を読み込み中");
					StartCoroutine(CreateOthersManekin(onComplete));
				}, onError, progress));
				return;
			}
			//他を作っていないなら作る
			else if(!IsOthersInit())
			{
				progress.SetProgressMessage(PROGRESS_PRIORITY, "アバター情報を読み込み中");
				StartCoroutine(CreateOthersManekin(onComplete));
				return;
			}

			//最大数が異なる場合はやり直し
			if(this.RevMaxCount > 0 && this.RevMaxCount != MaxCount)
			{
				// Passing false skips the isChecking guard, which is still true here during Check.
				StartCoroutine(ResetManekinOther(false, onComplete));
			} else {
				onComplete.Call();
			}
		}

		/// <summary>
		/// メインまねきんの生成
		/// </summary>
		/// <returns>The player manekin.</returns>
		/// <param name="isRecreatePlayer">If set to <c>true</c> is recreate player.</param>
		/// <param name="endCallback">Callback.</param>
		private IEnumerator CreatePlayerManekin(bool isRecreatePlayer = true, Action endCallback = null)
		{
			if (isRecreatePlayer )
			{
				//プレイヤーのまねきん生成済みならパーツのみ破棄して再利用
				if (player != null)
				{
					// An existing player object is kept and only its parts are destroyed before
					// Init runs again.
					player.DestroyManekin();
				} else {
					player = CreateManekinController ();
				}
			}

			//通信ケーブル引っこ抜かれた時とか、始めてのダウンロードなどのラグ対策でメインまねきん生成時間伸ばす
			yield return StartCoroutine (WaitSceneLoadingFinish ());

			// The player is the only controller initialized with true as the last argument; the
			// profile passes false and the others are copies.
			player.Init (defaultAtlasText, defaultJsonText, _material, true);
			yield return new WaitUntil(IsPlayerInit);

			isCreatingManekin = false;
			if (endCallback != null) {
				endCallback.Invoke ();
			}
		}

		/// <summary>
		/// プロフィール用まねきん人形を生成
		/// </summary>
		/// <returns>The profile manekin.</returns>
		private IEnumerator CreateProfileManekin(Action endCallback = null)
		{
			// Creates a new controller object on every call.
			profileManekin = CreateManekinController ();
			profileManekin.name = "ProfileManekinControllerObject";
			//通信ケーブル引っこ抜かれた時とか、始めてのダウンロードなどのラグ対策でメインまねきん生成時間伸ばす
			yield return StartCoroutine (WaitSceneLoadingFinish ());

			profileManekin.Init (defaultAtlasText, defaultJsonText, _material, false);
			yield return new WaitUntil(IsProfileManekinInit);

			if (endCallback != null) {
				endCallback.Invoke ();
			}
			isCreatingManekin = false;
		}

		void CreateSubManekin()
		{
			// The sub copies are cloned from the profile, so nothing is made until it is ready.
			if (!IsProfileManekinInit())
			{
				return;
			}
			playerSub = ManekinController.CopyInstance (profileManekin,_material);
			playerSub.name = "SubManekin";
			playerSub.transform.SetParent (container, false);
			profileSub = ManekinController.CopyInstance (profileManekin,_material);
			profileSub.name = "SubProfile";
			profileSub.transform.SetParent (container, false);
		}

		/// <summary>
		/// その他のまねきんを生成
		/// </summary>
		/// <returns>The others manekin.</returns>
		private IEnumerator CreateOthersManekin(Action endCallback = null)
		{
			// Copies are taken from the profile, so it must be initialized first.
			yield return new WaitUntil(IsProfileManekinInit);

			//通信ケーブル引っこ抜かれた時とか、始めてのダウンロードなどのラグ対策でメインまねきん生成時間伸ばす
			yield return StartCoroutine (WaitSceneLoadingFinish ());
			// Appends MaxCount copies to whatever the list already holds, named by index 0 to
			// MaxCount-1.
			for (int i = 0; i < MaxCount; i++) {
				var mc = ManekinController.CopyInstance (profileManekin, _material);
				mc.transform.SetParent (container, false);
				mc.name = "ManekinControllerObject:other:" + i;
				others.Add (mc);
			}

			if (endCallback != null) {
				endCallback.Invoke ();
			}
		}

		private IEnumerator WaitSceneLoadingFinish()
		{
			//ロビー画面とかはパッキパキ動いて欲しいので待たない
			if (!SceneManager.Instance.isSceneLoading)
			{
				yield break;
			}
			//待機開始時間
			float startTime = Time.realtimeSinceStartup; 
			//オーバーハングしないように5秒間だけ待つ
			yield return new WaitUntil(() =>Time.realtimeSinceStartup - startTime > 5 || !SceneManager.Instance.isSceneLoading);
			yield return null;
		}

		/// <summary>
		/// まねきん制御用Gameobjectを生成
		/// </summary>
		/// <returns>The manekin controller.</returns>
		private ManekinController CreateManekinController()
		{
			// The new object sits under container with its local position, rotation and scale
			// reset, and is marked DontDestroyOnLoad.
			GameObject gameObject = new GameObject ("ManekinControllerObject",typeof(ManekinController));
			gameObject.transform.SetParent (container);
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localEulerAngles = Vector3.zero;
			gameObject.transform.localScale = Vector3.one;
			DontDestroyOnLoad (gameObject);
			return gameObject.GetComponent<ManekinController> ();
		}

		/// <summary>
		/// 他の人のまねきんをリセット（本体情報が更新された場合に呼ばれる）
		/// </summary>
		/// <param name="isCheckStatus">If set to <c>true</c> is check status.</param>
		/// <param name="endCallback">End callback.</param>
		private IEnumerator ResetManekinOther(bool isCheckStatus = true,Action endCallback = null)
		{
			// With the check on, a running Check makes this a no-op apart from the callback.
			if (isCheckStatus && isChecking) {
				endCallback.Call ();
				yield break;
			}
			isChecking = true;
			if (this.RevMaxCount != 0) {
				// A pending RevMaxCount becomes the new maxCount and is cleared.
				this.maxCount = this.RevMaxCount;
				this.RevMaxCount = 0;
			}
			//数が多いなら減らす
			if (others.Count > MaxCount) {
				// Trims from the tail. With 9 others and MaxCount 5, indices 8 down to 5 are
				// removed, so 4 are destroyed and 0 to 4 stay.
				for (var i = others.Count - 1; i >= MaxCount; i--) {
					var target = others [i];
					others.RemoveAt (i);
					if (target != null) {
						target.DestroyManekin ();
						Destroy (target.gameObject);
					}
				}
			}

			//数が足りないなら増やす
			if (others.Count < MaxCount) {
				// Growing from 5 to 9 gives increase 4, and the new copies are named with indices
				// 5 to 8 so the names continue the sequence.
				int increase = MaxCount - others.Count;
				//待機
				yield return new WaitUntil (IsProfileManekinInit);
				yield return StartCoroutine (WaitSceneLoadingFinish ());
				//数だけ用意
				int tail = others.Count;
				for (int i = 0; i < increase; i++) {
					var mc = ManekinController.CopyInstance (profileManekin, _material);
					mc.transform.SetParent (container, false);
					mc.name = "ManekinControllerObject:other:" + (tail + i);
					others.Add (mc);
				}
			}
			isChecking = false;
			endCallback.Call ();
		}

		/// <summary>
		/// PCなどのメモリが潤沢な端末でmanekinのキャッシュを
		/// </summary>
		public void ActiveTextureInitSkipIgnore()
		{
			// Requires both player and profileManekin to exist.
			player.TextureController.SkipInitIgnore = true;
			profileManekin.TextureController.SkipInitIgnore = true;
		}
	}
}
