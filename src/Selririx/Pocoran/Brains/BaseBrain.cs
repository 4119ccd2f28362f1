/*
 * Generic base for scene brains. Awake finds or adds a PlayMakerFSM and gives the idle task
 * manager busy and idle callbacks on it. OnInit starts Initialize, which may show a loading punyu,
 * waits a frame, sets up the shared menu in menu scenes, then runs OnInitialize. OnInitialize runs
 * EndOfInitialize (awaited or not, depending on the scene), hides tips and calls GoReady. OnReady
 * runs EndOfReady, may supply the player's manekin, queues startup and story checks, and calls
 * GoIdle. Subclasses override the virtual hooks and properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Controllers.Common;

namespace Selririx.Pocoran.Brains
{
	/// <summary>
	/// シーンの脳みその基底.
	/// PlayMakerFSM の状態に合わせて 初期化(OnInitialize) → 準備(OnReady) → 待機(Idle) と進む.
	/// 待機中にストーリー・起動チェックを IdleTaskManager で順に行う
	/// </summary>
	public class BaseBrain<T> : SingletonMonoBehaviour<T> where T : MonoBehaviour
	{
		/// <summary>ストーリーを確認しないシーン</summary>
		public static readonly List<string> nonStoryTarget = new List<string>
		{
			"Splash", "Title", "Preload", "NameRegist", "AvatarSelectSimple", "AvatarSelectFree", "field", "Outing"
		};

		/// <summary>初期化の最後の処理が待機(Idle)を待つシーン. その終わりを待たずに Ready へ進む</summary>
		public static readonly List<string> idleAwaitingInitialize = new List<string>
		{
			"ShopTop", "ItemConsume", "ItemExchangeSeries"
		};

		/// <summary>BGM</summary>
		public SoundManager bgm;

		[NonSerialized]
		public PlayMakerFSM fsm;

		/// <summary>
		/// Set by the first OnInit call, so later calls return without starting Initialize again.
		/// </summary>
		private bool isInitializeStarted;

		/// <summary>初期化中にぷにゅぅを表示するか</summary>
		protected virtual bool IsShowInitializingPunyu { get { return false; } }

		/// <summary>プレイヤーのまねきんを自動で用意するか</summary>
		protected virtual bool IsAutoSupplyManekin { get { return true; } }

		/// <summary>初期化の終わりにTipsとぷにゅぅを自動で消すか</summary>
		protected virtual bool IsAutoDestroyTips { get { return true; } }

		/// <summary>起動チェックの優先度</summary>
		protected virtual int StartUpPriority { get { return (int)IdleTaskManager.Priority.StartUp; } }

		/// <summary>
		/// False while fsm is unassigned, as before Awake; otherwise it defers to the FSM's own
		/// idle check.
		/// </summary>
		public bool IsIdle { get { return fsm != null && fsm.IsIdle(); } }

		protected override void Awake()
		{
			base.Awake();
			fsm = GetComponent<PlayMakerFSM>();
			if (fsm == null)
			{
				fsm = gameObject.AddComponent<PlayMakerFSM>();
			}
			// The busy and idle lambdas read the fsm field at the moment they are called, not when
			// they are created here.
			IdleTaskManager.Instance.Init(fsm, () => fsm.GoBusy(), () => fsm.GoIdle());
		}

		/// <summary>FSM の開始状態に入った時</summary>
		private void OnInit()
		{
			if (isInitializeStarted) return;
			isInitializeStarted = true;
			StartCoroutine(Initialize());
		}

		private IEnumerator Initialize()
		{
			if (IsShowInitializingPunyu)
			{
				PreloadManager.Instance.CreateLoadingNonGaugePunyu();
			}
			// One frame passes after the optional punyu before the menu check and OnInitialize
			// run.
			yield return null;
			if (IsMenuScene())
			{
				// メインのシーンは共通メニューを持つ. 押したら忙しく、閉じたら待機に戻す
				Menu.Instance.Init(() => fsm.GoBusy(), () => fsm.GoIdle(), () => fsm.IsIdle());
			}
			yield return StartCoroutine(OnInitialize());
		}

		/// <summary>共通メニューを出すシーン(ストーリーを確認するメインのシーン)か</summary>
		private bool IsMenuScene()
		{
			string sceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
			// A menu scene has a non-empty name, is absent from nonStoryTarget, and passes
			// Support.CheckUserDataFlag. For example, Title is never a menu scene, whatever the
			// flag says.
			return !string.IsNullOrEmpty(sceneName) && !nonStoryTarget.Contains(sceneName) && Support.CheckUserDataFlag();
		}

		/// <summary>初期化. 終わったら Ready へ</summary>
		protected virtual IEnumerator OnInitialize()
		{
			// For ShopTop, ItemConsume and ItemExchangeSeries, EndOfInitialize runs as its own
			// coroutine, so tips are hidden and GoReady is called without waiting for it. Every
			// other scene waits for it to finish.
			if (idleAwaitingInitialize.Contains(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name))
			{
				StartCoroutine(EndOfInitialize());
			}
			else
			{
				yield return EndOfInitialize();
			}
			if (IsAutoDestroyTips)
			{
				PreloadManagerRoot.Instance.DisableTipsManager();
				PreloadManagerRoot.Instance.DisableLodingPunyu();
			}
			fsm.GoReady();
		}

		/// <summary>初期化の最後にシーンごとに行う処理</summary>
		protected virtual IEnumerator EndOfInitialize()
		{
			yield break;
		}

		/// <summary>準備. 終わったら Idle へ</summary>
		protected virtual IEnumerator OnReady()
		{
			// The subclass's EndOfReady completes before the manekin supply and the story tasks.
			yield return EndOfReady();
			if (IsAutoSupplyManekin)
			{
				SupplyManekin();
			}
			AddStoryTasks();
			fsm.GoIdle();
		}

		/// <summary>準備の最後にシーンごとに行う処理</summary>
		protected virtual IEnumerator EndOfReady()
		{
			yield break;
		}

		/// <summary>エラー時</summary>
		protected virtual void OnError(Exception error)
		{
			Debug.LogException(error);
			fsm.GoIdle();
		}

		/// <summary>起動チェック完了時</summary>
		protected virtual void OnStartUpCheckComplete()
		{
		}

		/// <summary>瞬間ストーリー完了時</summary>
		protected virtual void OnMomentaryStoryComplete()
		{
		}

		/// <summary>通常ストーリー完了時</summary>
		protected virtual void OnNormalStoryComplete()
		{
		}

		/// <summary>シーンの音を付ける(BGMを鳴らす)</summary>
		protected void AttachSE()
		{
			if (bgm != null && !bgm.IsPlaying())
			{
				bgm.Play();
			}
		}

		/// <summary>端末の負荷設定に合わせてまねきんの最大数を決める</summary>
		protected void SetManekinLimit()
		{
			// A stored low capacity flag of 1 gives 5. Any other value, including GetInt's default
			// of 0 when the key is unset, gives 9.
			ManekinManager.Instance.RevMaxCount = PlayerPrefs.GetInt(GlobalSettings.KeyLowCapacityMode) == 1 ? 5 : 9;
		}

		/// <summary>データが揃っていてプレイヤーのまねきんがまだなら作る</summary>
		private void SupplyManekin()
		{
			// The manekin check runs only when user data and the data managers are ready and the
			// player's manekin is not yet initialised; failures go to OnError.
			if (Support.CheckUserDataFlag() && Support.CheckDataManagersInit() && !ManekinManager.Instance.IsPlayerInit())
			{
				ManekinManager.Instance.Check(OnError, null, true);
			}
		}

		/// <summary>起動チェック・瞬間ストーリー・通常ストーリーを待機中の仕事に積む</summary>
		private void AddStoryTasks()
		{
			// Scenes that are not menu scenes queue nothing.
			if (!IsMenuScene())
			{
				return;
			}

			// Each check has its own local done flag, set inside its callbacks. The second lambda
			// given to AddAction reads that flag. Startup uses StartUpPriority, which subclasses
			// may override.
			bool startUpDone = false;
			IdleTaskManager.AddAction(() => Support.StartUpCheck(() =>
			{
				startUpDone = true;
				OnStartUpCheckComplete();
			}), () => startUpDone, StartUpPriority);

			bool momentaryDone = false;
			IdleTaskManager.AddAction(() => TutorialStoryManager.Instance.MomentaryStoryCheck(() =>
			{
				momentaryDone = true;
				OnMomentaryStoryComplete();
			}, e =>
			{
				momentaryDone = true;
				OnError(e);
			}), () => momentaryDone, IdleTaskManager.Priority.Momentary);

			bool normalDone = false;
			IdleTaskManager.AddAction(() => TutorialStoryManager.Instance.NormalStoryCheck(() =>
			{
				normalDone = true;
				OnNormalStoryComplete();
			}, e =>
			{
				normalDone = true;
				OnError(e);
			}), () => normalDone, IdleTaskManager.Priority.Story);
		}
	}
}
