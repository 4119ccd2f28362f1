/*
 * Keeps a history stack of visited scenes and drives Unity scene changes. Load pushes the current
 * scene onto the stack and makes the new one current, while Back pops entries to bring back an
 * earlier scene. Both paths end in LoadScene, which may first detour through the Preload scene
 * when the field scene is involved, then starts PreloadManager and the Wait coroutine. Wait waits
 * for user and avatar data, starts an async load with activation held back, and lets the new scene
 * activate through a one-shot step. LoadScene and Wait share loadingSceneName and isSceneLoading
 * to drop duplicate or outdated loads.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Brains;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Other;

namespace Selririx.Pocoran.Managers
{
    public class SceneManager : ApplicationMonoBehaviour<SceneManager>
    {
        // ----- variable 

        public Scene currentScene;

        /// <summary>
        /// Name of the scene being loaded. LoadScene ignores a repeat request for this same name,
        /// and Wait gives up if the value has changed to another name. It is cleared once
        /// activation is allowed or the load finishes.
        /// </summary>
        private string loadingSceneName;
        /// <summary>
        /// Set true only after Wait has finished its data waits, and set false when the async
        /// operation is done.
        /// </summary>
        public bool isSceneLoading;
        /// <summary>
        /// Runs once just before LoadSceneAsync and is then cleared; SetSceneEndCallback replaces
        /// any earlier one.
        /// </summary>
        private Action callbackSceneEnd;

        // ------------ enum

        public enum SceneAnimation
        {
            FadeInOunt = 0
            , None = 1
        }

        // enum SceneNames-------新シィーン切り替えためのenum -------
        public enum SceneName
        {
            /// <summary>
            /// Member names are also Unity scene names: Load(SceneName) and Back load by
            /// ToString(), so SceneName.Room loads the scene "Room".
            /// </summary>
            NONE = 0,
            Home = 1,

            Garden = 2,
            GardenEdit = 3,
            OtherGarden = 23,

            Room = 4,
            RoomEdit = 5,
            OtherRoom = 22,

            GachaSeries = 6,
            GachaDetail = 7,
            GachaList = 8,

            ItemExchangeSeries = 9,
            ItemExchangeDetail = 10,
            ItemTop = 11,
            AvatarItem = 12,

            ShopTop = 14,
            AvatarShop = 15,
            GardenShop = 16,
            InteriorItemShop = 17,
            ItemConsume = 21,
            Information = 24,

            Outing = 25,

            Title = 26,
            NameRegist = 27,
            AvatarSelectSimple = 28,
            AvatarSelectFree = 29,

            Preload = 30,
            Splash = 31,

            SendGift = 32,
            GachaRecycle = 33,
            
            field = 34,
        
            LikeLevelShop = 35
        }

        // ----------- function
        public Stack<Scene> stack = new Stack<Scene>();
		
        /// <summary>
        /// One history entry. info holds the scene's parameters, which LoadScene passes to
        /// PreloadManager.
        /// </summary>
        [Serializable]
        public class Scene
        {
            public SceneName sceneName;
            protected string _sceneName;
            public Dictionary<string, object> info;

            /// <summary>
            /// Falls back to the enum name when no string was set and caches it; an entry with
            /// sceneName Room and no string returns "Room".
            /// </summary>
            public string SceneName
            {
                get
                {
                    if (string.IsNullOrEmpty(_sceneName))
                    {
                        _sceneName = sceneName.ToString();
                    }
                    return _sceneName;
                }
                set
                {
                    _sceneName = value;
                }
            }
        }

        /// <summary>
        /// Back strips this key from the scene it restores, and Wait skips the owned-item wait when
        /// the key is present.
        /// </summary>
        public bool IsJustUserCreated()
        {
            if (currentScene == null) return false;
            if (currentScene.info == null) return false;
            return currentScene.info.ContainsKey("createdManekin");
        }

        /// <summary>
        /// Pops index entries, and the last one popped becomes current; the scene that was current
        /// is dropped, not pushed. Example: stack top-first [Garden, Home] with index 2 pops
        /// Garden, then Home, leaving Home current and the stack empty. Nothing happens if the
        /// stack is empty, there is no current scene, or index exceeds the stack size. An index of
        /// 0 reloads the current scene.
        /// </summary>
        public void Back(int index, Dictionary<string, object> info)
        {
            if (stack.Count < 1) return;
            if (currentScene == null) return;
            if (stack.Count < index) return;

            for (int i = 0; i < index; i++)
            {
                currentScene = stack.Pop();
            }

            const string key = "createdManekin";
            if (currentScene.info != null && currentScene.info.ContainsKey(key))
            {
                currentScene.info.Remove(key);
            }

            // Null info keeps the entry's stored parameters; a non-null dictionary replaces them
            // wholesale.
            if (info != null)
            {
                currentScene.info = info;
            }
            // Calls LoadScene directly rather than Load, so nothing is pushed onto the stack.
            LoadScene(currentScene.SceneName, null);
        }

        public void Back()
        {
            Back(1, null);
        }

        /// <summary>
        /// Returns to the nearest Room entry; does nothing if no Room entry is on the stack.
        /// </summary>
        public void BackToMainScene()
        {
            Back(new List<string>() { SceneName.Room.ToString() });
        }

        public void Back(SceneName sceneName, Dictionary<string, object> info = null)
        {
            Back(new List<SceneName>() { sceneName }, info);
        }

        public void Back(string sceneName, Dictionary<string, object> info = null)
        {
            Back(new List<string>() { sceneName }, info);
        }

        public void Back(List<SceneName> sceneName, Dictionary<string, object> info = null)
        {
            Back(sceneName.ConvertAll(a => a.ToString()), info);
        }

        /// <summary>
        /// Stack enumeration runs top first, so count is the 1-based depth of the nearest match.
        /// Example: top-first [Shop, Room, Home] with {Room} gives count 2, which pops Shop and
        /// Room and makes Room current. Nothing happens when no entry matches.
        /// </summary>
        public void Back(List<string> sceneName, Dictionary<string, object> info = null)
        {
            int count = 0;
            foreach (var item in stack)
            {
                count += 1;
                if (sceneName.Contains(item.SceneName))
                {
                    Back(count, info);
                    break;
                }
            }
        }

        public void Clear()
        {
            stack.Clear();
        }

        /// <summary>
        /// Checks only the stacked history, not currentScene.
        /// </summary>
        public bool Has(SceneName sceneName)
        {
            foreach (var item in stack)
            {
                if (sceneName.ToString() == item.SceneName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Pops up to index entries, clamped to the stack size, without loading a scene or touching
        /// currentScene.
        /// </summary>
        public void Remove(int index)
        {
            int removeIndex = index;
            if (stack.Count < index)
            {
                removeIndex = stack.Count;
            }

            for (int i = 0; i < removeIndex; i++)
            {
                stack.Pop();
            }
        }

        public void RemoveMatch(SceneName sceneName)
        {
            RemoveMatch(new List<SceneName>() { sceneName });
        }

        public void RemoveMatch(string sceneName)
        {
            RemoveMatch(new List<string>() { sceneName });
        }

        public void RemoveMatch(List<SceneName> sceneName)
        {
            RemoveMatch(sceneName.ConvertAll(a => a.ToString()));
        }

        /// <summary>
        /// Copying top-first into temporary reverses the order, and copying back reverses it again.
        /// Example: top-first [A, B, C] minus B: temporary gets A then C, is read back as C, A, and
        /// the stack ends as A on top of C.
        /// </summary>
        public void RemoveMatch(List<string> sceneName)
        {
            Stack<Scene> temporary = new Stack<Scene>(stack.Count);
            foreach (var item in stack)
            {
                if (!sceneName.Contains(item.SceneName))
                {
                    temporary.Push(item);
                }
            }
            stack.Clear();
            foreach (var item in temporary)
            {
                stack.Push(item);
            }
        }

        public void RemoveOther(SceneName sceneName)
        {
            RemoveOther(new List<SceneName>() { sceneName });
        }

        public void RemoveOther(string sceneName)
        {
            RemoveOther(new List<string>() { sceneName });
        }

        public void RemoveOther(List<SceneName> sceneNames)
        {
            RemoveOther(sceneNames.ConvertAll(a => a.ToString()));
        }

        /// <summary>
        /// Keeps only entries whose names are listed; the same double copy keeps their original
        /// order.
        /// </summary>
        public void RemoveOther(List<string> sceneNames)
        {
            Stack<Scene> temporary = new Stack<Scene>(stack.Count);
            foreach (var item in stack)
            {
                if (sceneNames.Contains(item.SceneName))
                {
                    temporary.Push(item);
                }
            }
            stack.Clear();
            foreach (var item in temporary)
            {
                stack.Push(item);
            }
        }

        /// <summary>
        /// シーンをロードする
        /// ロードのパラメータ assets/Plugins/pacochan/Scripts/SceneManager/SceneParam.cs 
        /// メンバー変数で定義されていない場合は info に入れる
        /// </summary>
        public void Load(SceneName sceneName, Dictionary<string, object> info = null, SceneAnimation sceneAnimation = SceneAnimation.None, Func<float, bool> loadingOperation = null)
        {
            // Any older entries for the target are dropped, so the target never also sits in the
            // history below itself.
            RemoveMatch(sceneName);

            var newScene = new Scene();
            newScene.SceneName = sceneName.ToString();
            newScene.sceneName = sceneName;
            newScene.info = info;

            // Example: from Home, Load(Room) pushes Home and makes Room current; calling
            // Load(Room) again pushes nothing and only replaces the current entry and its info.
            if (currentScene != null && currentScene.SceneName != sceneName.ToString())
            {
                stack.Push(currentScene);
            }
            currentScene = newScene;
            LoadScene(sceneName.ToString(), loadingOperation);
        }

        public void Load(string sceneName, Dictionary<string, object> info = null, SceneAnimation sceneAnimation = SceneAnimation.None, Func<float, bool> loadingOperation = null)
        {
            RemoveMatch(sceneName);

            var newScene = new Scene();
            // If the name is not an enum member, the error is logged and the enum field stays
            // NONE, but the string name is still loaded.
            try
            {
                newScene.sceneName = (SceneName)Enum.Parse(typeof(SceneName), sceneName);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            newScene.SceneName = sceneName;
            newScene.info = info;

            if (currentScene != null && currentScene.SceneName != sceneName)
            {
                stack.Push(currentScene);
            }
            currentScene = newScene;

            LoadScene(sceneName, loadingOperation);
        }

        /// <summary>
        /// Shared end of Load and Back. It expects currentScene to already be the target entry,
        /// because its info is the one read and modified here.
        /// </summary>
        private void LoadScene(string sceneName, Func<float, bool> loadingOperation)
        {
            Debug.Log("LoadScene: " + sceneName);
            StateLockChecker.Instance.ClearCheckStateAdd();
            StateLockChecker.StartCheck();

            // The state-lock calls above still run for a duplicate request that is ignored here.
            if (loadingSceneName == sceneName)
            {
                Debug.LogWarning("LoadScene (duplicate). not work):" + loadingSceneName);
                return;
            }
            if (QualitySettings.vSyncCount == 0)
            {
                QualitySettings.vSyncCount = 1;
                Application.targetFrameRate = -1;
            }
            // Any Photon connection is closed on every scene change that gets past the duplicate
            // check.
            if (PhotonNetwork.connected)
            {
                PhotonNetwork.Disconnect();
            }

            // After Load, the top of the stack is the scene being left. Moving into or out of
            // field (target not "title") stores the target under the NEXT key and loads Preload
            // instead. In that nested call lastScene is still field, but the NEXT key now exists,
            // which stops the detour from repeating. An existing FROM_PRELOAD key skips the detour
            // entirely.
            Scene lastScene = !stack.IsNullOrEmpty() ? stack.Peek() : null;
            if (sceneName != "title" &&
                (sceneName == SceneName.field.ToString() || (lastScene != null && lastScene.SceneName == SceneName.field.ToString())))
            {
                if (currentScene.info == null) currentScene.info = new Dictionary<string, object>();
                if (!currentScene.info.ContainsKey("PreloadBrain$SCENE_PARAM_FROM_PRELOAD"))
                {
                    if (!currentScene.info.ContainsKey("PreloadBrain$SCENE_PARAM_NEXT"))
                    {
                        currentScene.info.Add("PreloadBrain$SCENE_PARAM_NEXT", sceneName);
                        LoadScene(SceneName.Preload.ToString(), loadingOperation);
                        return;
                    }
                }
            }

            BrowsStatusManager.Instance.Commit();

            // Set before the coroutine starts so that Wait can compare against it after its waits.
            loadingSceneName = sceneName;

			Manager.PreloadManager.Instance.Load (sceneName, currentScene.info, null);
            StartCoroutine(Wait(sceneName, loadingOperation));
        }

        public void SetSceneEndCallback(Action callback)
        {
            callbackSceneEnd = callback;
        }

        private IEnumerator Wait(string sceneName, Func<float, bool> loadingOperation)
        {
            QuestManager.Instance.Hide();

            AsyncOperation operation = null;

            bool isOnMoveCalledOnce = false;

            // The loop below may call this every frame once loadingOperation returns true, so the
            // flag makes the cleanup and activation run only once. Clearing loadingSceneName here
            // lets the next LoadScene proceed even before activation completes.
            Action onMove = () =>
            {
                if (isOnMoveCalledOnce) return;
                if (sceneName != "Preload")
                {
                    if (ManekinTextureCache.Instance.ReleaseSceneCache())
                    {
                        ManekinTextureCache.Instance.GetSelf().Release();
                    }
                    ManekinTextureCache.Instance.DisableSkipDestroyCache32();
                }

                if (sceneName == SceneName.Room.ToString())
                {
                    // Entering Room while MaxCount is 9 limits avatars to
                    // VisitorGroupController.OthersLimit; every other scene turns the limit off.
                    if (ManekinManager.MaxCount == 9)
                    {
                        ManekinManager.Instance.isTemporarilyReduceManekinEnabled = true;
                        ManekinManager.Instance.temporarilyReducedMaxCount = VisitorGroupController.OthersLimit;
                    }
                }
                else
                {
                    ManekinManager.Instance.isTemporarilyReduceManekinEnabled = false;
                }

                ApiLoadingManager.Instance.Hide();

                // field and Preload use Collect; all other scenes use ForceCollect.
                if (sceneName == SceneName.field.ToString() || sceneName == SceneName.Preload.ToString())
                {
                    ManekinManager.Instance.Collect();
                }
                else
                {
					ManekinManager.Instance.ForceCollect ();
                }

                UserAvatarTextureManager.Instance.ClearOthers();

                operation.allowSceneActivation = true;
                loadingSceneName = null;
                isOnMoveCalledOnce = true;
            };


            // Based on currentScene rather than the name being loaded, so during a Preload detour
            // it reflects the final target.
            bool isGoTitle = currentScene.sceneName == SceneName.Title;

            // 日時取得のリセット
            if (!isGoTitle)
                DateTimeManager.Instance.GetTime ((DateTime t) => { }, null);

            // ユーザーの読み込み
            if (!isGoTitle)
            {
                if (Support.CheckUserDataFlag())
                {
                    if (UserDataManager.Instance.IsInit() && !OwnedItemManager.Instance.refreshed)
                    {
                        OwnedItemManager.Instance.RefreshOnBackground();
                    }
                }
                // リフレッシュしなくでいいと判断したらそのまま
                if (Support.CheckUserDataFlag() && currentScene.info != null && !currentScene.info.ContainsKey("createdManekin"))
                {
                    // The owned-item refresh is awaited only when the flag is set, info exists and
                    // lacks createdManekin; null info takes the shorter wait.
                    yield return new WaitWhile(() => PreloadManager.Instance.IsLoading || !OwnedItemManager.Instance.Refreshed() || !ManekinManager.Instance.IsPlayerInit());
                }
                else
                {
                    yield return new WaitWhile(() => PreloadManager.Instance.IsLoading || !ManekinManager.Instance.IsPlayerInit());
                }


				if (sceneName == SceneName.AvatarSelectSimple.ToString())
				{
					yield return new WaitWhile(() => !ManekinManager.Instance.IsOthersInit());
				}
			}

            // A newer LoadScene during the waits changes loadingSceneName, so this coroutine ends
            // quietly and leaves the newer load running.
            if (sceneName != loadingSceneName) yield break;

            isSceneLoading = true;

            // とまっていたら
            float startTime = Time.realtimeSinceStartup;
            // Waits for avatar creation to finish, but no longer than 8 seconds of real time,
            // which timeScale does not affect.
            yield return new WaitWhile(() =>
            {
                return (Time.realtimeSinceStartup - startTime) <= 8f && ManekinManager.Instance.isCreatingManekin;
            });

            PreloadManagerRoot.Instance.tipsManager.ToggleBGAppearance(true);

            if (callbackSceneEnd != null)
            {
                callbackSceneEnd();
                callbackSceneEnd = null;
            }

            operation = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName);
            // With activation held, Unity keeps progress at 0.9 or below and isDone false until
            // onMove sets allowSceneActivation.
            operation.allowSceneActivation = false;

            // Without a progress function the scene activates as soon as loading allows.
            if (loadingOperation == null)
            {
                onMove();
                yield return new WaitWhile(() => !operation.isDone);

                isSceneLoading = false;
                yield break;
            }

            // Each frame passes progress to loadingOperation, and a true result triggers
            // activation. The function must eventually return true, or isDone never becomes true
            // and the loop keeps running.
            bool isOperationDone = false;
            while (true)
            {
                isOperationDone = loadingOperation(operation.progress);
                if (isOperationDone)
                {
                    onMove();
                }

                if (operation.isDone)
                {
                    loadingSceneName = null;
                    isSceneLoading = false;
                    break;
                }
                yield return new WaitForEndOfFrame();
            }
            Debug.LogWarning("Scene Loading Complete!");
        }
    }
}
