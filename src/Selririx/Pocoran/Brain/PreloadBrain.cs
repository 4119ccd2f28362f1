/*
 * Drives the preload scene through a state machine. Initialization hides covers, shows a loading
 * indicator, clears the tutorial texture cache and frees unused assets, then the state moves to
 * ready and then idle. At idle, the brain either returns to a scene named in the current scene's
 * info, flagging that it came through preload, or starts the room path. The room path shows tips
 * and creates one shared progress indicator. It then loads room data, reloads every field one by
 * one, and queues the Room scene. Loading errors tear down the indicator and tips and return to
 * the title.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Brains;
using Selririx.Pocoran.Controllers.Common;

namespace Selririx.Pocoran.Brain
{


	/// <summary>
	/// プリロードBrain
	/// </summary>
	public class PreloadBrain : BaseBrain<PreloadBrain>
	{

        #region public members.
        /// <summary>シーンパラメータを渡すためのキー.遷移先のシーン名</summary>
	    public const string SCENE_PARAM_NEXT_SCENE_NAME = "PreloadBrain$SCENE_PARAM_NEXT";
	    /// <summary>シーンパラメータを渡すためのキー.プリロード経由しているかどうか</summary>
		public const string SCENE_PARAM_FROM_PRELOAD = "PreloadBrain$SCENE_PARAM_FROM_PRELOAD";

        #endregion

        #region MonoBehaviour.

		/// <summary>
		/// ライフタイム
		/// </summary>
        protected override IEnumerator OnInitialize()
        {
			PopupCover.Instance.Hide();
			ApiLoadingManager.Instance.Hide();
			// The loading indicator is keyed by this object's name, after any earlier one has been
			// hidden.
			ApiLoadingManager.Instance.Show(name);
 
            PopupCover.Instance.ClearCoverEnable = true;

            AttachSE();
            // キャッシュの初期化
            ManekinTextureCache.Instance.DestroyTutorial();

	        // Unused assets are unloaded and collected before the cache check below runs.
	        yield return EndOfInitialize();
			// UserDataManager's compressed-load wait is activated only when InitCache returns
			// true.
			if (ManekinTextureController.InitCache())
			{
				UserDataManager.Instance.ActiveCompressedLoadWait();
			}

            fsm.GoReady();
        }
	    
        protected override IEnumerator EndOfInitialize()
        {
	        yield return Resources.UnloadUnusedAssets();
	        // The forced collection runs after the unload finishes, so objects released by it can
	        // be reclaimed.
	        System.GC.Collect();
        }

        protected override IEnumerator OnReady()
        {
	        yield return EndOfReady();
	        fsm.GoIdle();
            yield return null;
        }

	    /// <summary>
	    /// フィールド再構築処理
	    /// </summary>
	    /// <param name="punyu"></param>
	    /// <param name="onError"></param>
	    /// <returns></returns>
	    private IEnumerator InnerLoadField(LoadingPunyuController punyu, Action<Exception> onError)
	    {
		    // Every field from the server master data is reloaded. With an empty list the loop is
		    // skipped, and the Room load is still queued.
		    List<Field> fields = ServerMasterManager.Instance.GetField();

		    // プリロードでフィールドの更新を、全フィールド対して行う
		    foreach (Field f in fields)
		    {
			    Dictionary<string, object> param = PhotonUtil.PackSceneParameter(f, null);
			    // The fields share 0.4 of the progress bar. With 4 fields, each gets 0.1. Together
			    // with the 0.6 given to room data, the bar totals 1.0.
			    param.Add("progressWeight", 0.4f / (float)fields.Count); // 進捗バーの重み付けを追加
			    param.Add("punyu", punyu); // 統一ぷにゅーを渡す
			    param.Add("isDefaultTips", true); // デフォルトのTipsを使用する
			    param.Add("noCheckTexture", true); // プリロード時にフィールドの背景・穴のチェックを行わない
			    PreloadManager.Instance.Load("field", param, delegate(Exception e) { onError(e); });

			    // Fields load strictly one after another: the next request starts only after
			    // PreloadManager stops reporting IsLoading.
			    yield return new WaitWhile(delegate()
			    {
				    return PreloadManager.Instance.IsLoading;
			    });
		    }

		    // roomSceneに遷移予約を入れます
		    Dictionary<string, object> dict = new Dictionary<string, object>();
		    dict["createdManekin"] = "Created Manekin";

		    // The Room scene is queued with a condition that holds only once progress exceeds 0.8
		    // and the API manager is idle.
		    SceneManager.Instance.Load(
			    SceneManager.SceneName.Room,
			    dict,
			    SceneManager.SceneAnimation.None, 
			    (p) => p > 0.8f && APIManager.Instance.IsIdle()
		    );
		}

        /// <summary>
        /// Room画面へ遷移
        /// </summary>
        private void GoRoom()
        {
	        fsm.GoBusy();

	        Debug.Log("[title] GoRoom");

	        TipsManager tips = PreloadManagerRoot.Instance.tipsManager;
	        tips.defaultTexture = PreloadManagerRoot.Instance.tipsTexture;
	        tips.isLoop = true;

	        // エラーハンドラ用デリゲートの定義
	        Action<Exception> onError = (error) =>
            {
                // The error path disables the loading indicator only if one exists in the scene,
                // so an error raised before it was created does not touch it.
                var punyu = FindObjectOfType<LoadingPunyuController>();
                if (punyu != null)
                {
                    PreloadManagerRoot.Instance.DisableLodingPunyu();
                }

                if (tips != null)
                {
                    PreloadManagerRoot.Instance.DisableTipsManager(false, false);
                }

                TitleBrain.BackToTitle(null);
            };

	        // ビジュアルTipsを表示、表示完了後読込み開始
	        tips.ShowTips(() =>
	        {
		        // ぷにゅぅを作る
		        var punyu = PreloadManager.Instance.CreateLoadingPunyu(
			        100L,
			        () => PreloadManager.Instance.GetProgress,
			        () => true
		        );
		        punyu.LoadingTextEnabled = true;
		        punyu.SetProgressMessage("更新を確認しています");

		        // リスナー定義
		        var listener = new PreloadManager.RoomLoadListener(
                    () =>
                    {
                    },
                    () =>
                    {
                        // Field reloading starts only from the listener's second callback, after
                        // room data has loaded. The first callback does nothing.
                        StartCoroutine(InnerLoadField(punyu, onError));
                    },
                    onError
                );

		        // ロードリクエストを投げる
		        PreloadManager.Instance.StartLoadRoomData(
			        false,
			        listener,
			        punyu, // 統一ぷにゅー
			        0.6f // 全フィールド更新
		        );
	        }, onError, false, TipsManager.TipsImageCondition.Normal);
        }

		/// <summary>
		/// Idle時
		/// </summary>
		private void OnIdle()
		{
			SceneManager.Scene current = SceneManager.Instance.currentScene;
			object nextSceneName;

			if (current != null && current.info != null && 
				current.info.TryGetValue(SCENE_PARAM_NEXT_SCENE_NAME, out nextSceneName))
			{
				// The redirect key is removed before the same info dictionary is passed on, and
				// the from-preload flag is set on it instead.
				current.info.Remove(SCENE_PARAM_NEXT_SCENE_NAME);
				current.info[SCENE_PARAM_FROM_PRELOAD] = true;

				// 遷移予約されていた場合、そのシーンに戻る
				SceneManager.Instance.Load((string) nextSceneName, current.info, SceneManager.SceneAnimation.None);
			}
			else
			{
				GoRoom();
			}
		}

        protected override void OnError(Exception error)
        {
            // Any brain error sends the user to Title with an empty parameter dictionary.
            SceneManager.Instance.Load(SceneManager.SceneName.Title, new Dictionary<string, object>(), SceneManager.SceneAnimation.None);
        }

        #endregion
	}
}
