/*
 * Drives the loading screens shown between scenes. Load maps a scene name to a matching
 * Load<scene> method by reflection. Each such method starts server requests and AssetBundle
 * downloads, then publishes two shared delegates: getProgressMethod for the gauge value and
 * loadingTerm for whether loading goes on. GetProgress and IsLoading expose these to callers.
 * Bundle downloads go through LoadAssetBundle, which fills the shared targets list, runs at most
 * two downloads at once and clears the list when they all end. Several scenes show a randomly
 * advancing gauge while data arrives, errors route through the onError wrapper set by Load, and
 * fetched data is written into the args dictionary under fixed keys.
 */
using Selririx.Framework;
using Selririx.Pocoran.Brains;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UniRx;
using UnityEngine;
using Selririx.Pocoran.Controllers.Common;

namespace Selririx.Pocoran.Manager {
    /// <summary>
    /// Singleton MonoBehaviour whose shared fields (targets, getProgressMethod, loadingTerm,
    /// onError and the per-scene flags) hold the state of the current load, so each new load
    /// overwrites what the previous one published.
    /// </summary>
    public class PreloadManager : SingletonMonoBehaviour<PreloadManager> {
        /// <summary>
        /// Bundles the three callbacks StartLoadRoomData invokes: OnStart before initialization
        /// begins, then OnComplete or OnError when it ends. All three are called without null
        /// checks, so each must be set.
        /// </summary>
        public class RoomLoadListener {
            public Action OnStart { get; set; }
            public Action OnComplete { get; set; }
            public Action<Exception> OnError { get; set; }
            public RoomLoadListener(Action onStart, Action onComplete, Action<Exception> onError) {
                OnStart = onStart;
                OnComplete = onComplete;
                OnError = onError;
            }
        }

        private const string PunyuLoaderPath = "Prefabs/Common/LoadingPunyuCanvas";
        /// <summary>
        /// Set by InnerLoadGarden once data managers are ready; lets LoadGarden's gauge jump from
        /// its held value to 1.
        /// </summary>
        bool allFinish;
        /// <summary>
        /// AssetBundle情報
        /// </summary>
        List<AssetBundleInfo> targets;
        /// <summary>
        /// Gauge value source read by GetProgress; replaced by each Load method and by
        /// CreateLoadingPunyu.
        /// </summary>
        Func<float> getProgressMethod;
        /// <summary>
        /// Returns true while the current load is still running; read by IsLoading and reassigned
        /// by each Load method.
        /// </summary>
        Func<bool> loadingTerm;
        /// <summary>
        /// Wrapper built in Load around the caller's handler; field loading errors call it with an
        /// ApplicationException.
        /// </summary>
        Action<Exception> onError;
        /// <summary>
        /// Cleared by InnerLoadGarden or by LoadGarden's failure handler to end the garden loading
        /// term.
        /// </summary>
        bool isLoadGarden = true;
        /// <summary>
        /// Bounds for the random value the room and garden gauges hold once their fake progress
        /// passes min, e.g. anything from 0.85 to 0.95.
        /// </summary>
        float min = 0.85f;
        float max = 0.95f;
        /// <summary>
        /// Set on any field load error; makes Loadfield's loadingTerm return false so the loading
        /// screen stops.
        /// </summary>
        private bool outingIsErrorQuit;
        /// <summary>
        /// Kept across Loadfield calls; when false, InnerLoadField clears the tips manager's
        /// default texture.
        /// </summary>
        private bool isDefaultTips;
        /// <summary>
        /// Priority value passed to both SetProgressMessage and EndProgress on the map download
        /// ProgressContext.
        /// </summary>
        private int PROGRESS_PRIORITY = 30;
        /// <summary>
        /// Loading flags for the other-garden, other-room and own-room screens. Each loadingTerm
        /// reads its flag, and completion checks or failure handlers set it false.
        /// </summary>
        private bool isLoadOtherGarden = true;
        private bool isLoadOtherRoom = true;
        private bool isLoadRoom = true;
        /// <summary>
        /// Set by InnerLoadRoom when data managers are ready so LoadRoom's gauge can reach 1.
        /// </summary>
        private bool allFinishRoom;
        /// <summary>
        /// Set by StartLoadRoomData; while true, LoadRoom returns at once and leaves the loading
        /// state to StartLoadRoomData.
        /// </summary>
        private bool fromTitle;
        #region 読み込み進捗管理

        /// <summary>
        /// Returns 1 when no progress source is set, so a caller sees the gauge as full.
        /// </summary>
        public float GetProgress {
            get { return getProgressMethod != null ? getProgressMethod() : 1F; }
        }

        /// <summary>
        /// False when no loading term is set.
        /// </summary>
        public bool IsLoading {
            get { return loadingTerm != null && loadingTerm(); }
        }

        /// <summary>
        /// True while any queued bundle has not finished; a null or empty list counts as not
        /// loading.
        /// </summary>
        public bool IsAssetBundleLoading {
            get { return targets != null && !targets.TrueForAll((AssetBundleInfo a) => { return a.IsLoadComplete(); }); }
        }

        /// <summary>
        /// Sum of bytes downloaded so far across the queued bundles; 0 when nothing is queued.
        /// </summary>
        public long GetCurrentAssetBundleDownloadSize() {
            long size = 0;
            if (targets != null) {
                for (int i = 0, icnt = targets.Count; i < icnt; i++) {
                    AssetBundleInfo info = targets[i];
                    size += info.GetCurrentDownloadSize();
                }
            }
            return size;
        }

        /// <summary>
        /// Sum of the full sizes of the queued bundles. It is used as the gauge total and, compared
        /// with 0, passed to ShowTips by LoadAssetBundle.
        /// </summary>
        public long GetTotalAssetBundleDonwloadSize() {
            long size = 0;
            if (targets != null) {
                for (int i = 0, icnt = targets.Count; i < icnt; i++) {
                    AssetBundleInfo info = targets[i];
                    size += info.GetSize();
                }
            }
            return size;
        }

        /// <summary>
        /// Byte-weighted progress over all queued bundles rather than an average of fractions:
        /// bundles at 30/100 and 50/300 give 80/400 = 0.2. A null or empty list returns 1, which is
        /// also what callers see after InnerLoadAssetBundle clears the list.
        /// </summary>
        public float GetAssetBundleProgress() {
            long dl = 0, total = 0;
            if (targets != null && targets.Count > 0) {
                for (int i = 0, icnt = targets.Count; i < icnt; i++) {
                    AssetBundleInfo info = targets[i];
                    dl += info.GetCurrentDownloadSize();
                    total += info.GetSize();
                }
            } else {
                return 1.0f;
            }
            return (float)dl / (float)total;
        }

        #endregion

        /// <summary>
        /// 読み込みを行う画面
        /// </summary>
        /// <param name="sceneName"></param>
        /// <param name="args"></param>
        /// <param name="onError"></param>
        public void Load(string sceneName, Dictionary<string, object> args, Action<Exception> onError = null) {
            // Replaces any handler from an earlier load. With no handler given, errors send the
            // player back to the room scene.
            this.onError = (Exception obj) => {
                if (onError == null) {
                    GoBackMyRoom();
                } else {
                    onError(obj);
                }
            };

            Type methodsType = GetType();

            // Looks up an instance method, public or not, named "Load" plus the scene name, with
            // case matched exactly: scene "Room" resolves to LoadRoom and "field" to Loadfield.
            string methodName = "Load" + sceneName;
            MethodInfo willLoad = methodsType.GetMethod(methodName, (BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance));
            if (willLoad != null) {
                try {
                    // Invoke wraps anything the target throws in a TargetInvocationException,
                    // which is only logged here; onError is not called for it.
                    willLoad.Invoke(this, new object[] { args });
                } catch (Exception ex) {
                    Debug.LogError(ex);
                }
            } else {
                // With no matching method, nothing happens unless the user data flag check passes
                // and the scene is not Preload.
                if (!Support.CheckUserDataFlag() || sceneName == SceneManager.SceneName.Preload.ToString()) {
                    return;
                }
                string scName = "SceneName = " + sceneName;
                Debug.Log(scName);

                bool isDataLoading = true;
                // Keeps IsLoading true until data managers report initialized, or until the
                // callback below clears isDataLoading.
                loadingTerm = delegate () {
                    return isDataLoading && !Support.CheckDataManagersInit();
                };
                // When the delegate passed here runs, it clears isDataLoading and ends the loading
                // term whether or not the managers report initialized.
                Support.Instance.InitDataManagers(false, delegate (Exception err) {
                    isDataLoading = false;
                }, null, null, true);
            }
        }

        /// <summary>
        /// プログレスバー管理クラスを生成する
        /// ※Preloadカンバスから取ってきたものをそのまま生成しているので、PreloadCanvasが生成されていないとだめ。
        /// </summary>
        /// <param name="totalDownloadValue">・・・合計サイズ</param>
        /// <param name="progressMethod">・・・進捗を返す関数</param>
        /// <param name="loadingTerm">・・・読み込み完了を返す関数</param>
        /// <returns>進捗管理クラス</returns>
        public LoadingPunyuController CreateLoadingPunyu(long totalDownloadValue, Func<float> progressMethod, Func<bool> loadingTerm) {
            // Publishes the progress and loading delegates so GetProgress and IsLoading follow
            // this screen, then initializes the shared loading view with the total size.
            getProgressMethod = progressMethod;
            this.loadingTerm = loadingTerm;
            LoadingPunyuController loadingPunyu = PreloadManagerRoot.Instance.GetLoadingPunyu();
            loadingPunyu.Init(totalDownloadValue, progressMethod);
            return loadingPunyu;
        }

        /// <summary>
        /// ゲージなしのぷにゅーさんを生成する
        /// ※Preloadカンバスから取ってきたものをそのまま生成しているので、PreloadCanvasが生成されていないとだめ。
        /// </summary>
        /// <param name="isAvatar">・・・アバターの読み込みの場合はtrue</param>
        public LoadingPunyuController CreateLoadingNonGaugePunyu(bool isAvatar = false) {
            // Unlike CreateLoadingPunyu, this leaves getProgressMethod and loadingTerm unchanged.
            // The returned view may be null, and the gauge-less animation is shown only when one
            // exists.
            LoadingPunyuController loadingPunyu = PreloadManagerRoot.Instance.GetLoadingPunyu();
            if (loadingPunyu != null) {
                loadingPunyu.ShowNonGaugeLoading(isAvatar);
            }
            return loadingPunyu;
        }

        /// <summary>
        /// AssetBundle読み込みを行う
        /// ※読み込みを行うと１でクリアする。
        /// </summary>
        public void LoadAssetBundle(List<string> bundleIds, bool isDownloadOnly, Action<Exception> onError) {
            //対象となるAssetBundle情報を取得する
            if (isDownloadOnly) {
                // Download-only mode queues the listed bundles whose CheckBundleHash returns
                // false. Ids not in the server bundle list are ignored, and duplicate ids have no
                // effect because filtering runs over server entries.
                targets = ServerMasterManager.Instance.GetAssetBundleInfo().FindAll((AssetBundleInfo a) => {
                    return bundleIds.Contains(a.GetBundleId()) && !a.CheckBundleHash();
                });
            } else {
                // Otherwise queues the listed bundles not already held in AssetBundleStorage.
                targets = ServerMasterManager.Instance.GetAssetBundleInfo().FindAll((AssetBundleInfo a) => {
                    return bundleIds.Contains(a.GetBundleId()) && !AssetBundleStorage.Instance.Has(a.GetBundleId());
                });
            }
            // With nothing pending, no tips screen appears and no download starts. The download
            // coroutine starts only from the tips start callback, and the last argument tells
            // ShowTips whether the total size is zero.
            if (IsAssetBundleLoading) {
                PreloadManagerRoot.Instance.tipsManager.ShowTips(
                    () => { StartCoroutine(InnerLoadAssetBundle(targets)); },
                    (Exception error) => {
                        if (onError != null) {
                            onError(error);
                        }
                    },
                    (GetTotalAssetBundleDonwloadSize() == 0));
            }
        }

        /// <summary>
        /// Downloads the given bundles at most two at a time, polling once per frame for a free
        /// slot, and finishes when each bundle has reported success or error.
        /// </summary>
        private IEnumerator InnerLoadAssetBundle(List<AssetBundleInfo> infos) {
            int count = infos.Count;
            // threads holds the ids in flight and complete holds the finished ids; the slot wait
            // and the final wait both read these lists.
            List<string> threads = new List<string>();
            List<string> complete = new List<string>();
            int maxCount = 2;
            for (int i = 0; i < count; i++) {
                //ロードできる数になるまで待つ
                while (threads.Count >= maxCount) {
                    yield return null;
                }

                AssetBundleInfo info = infos[i];
                string id = info.GetBundleId();
                threads.Add(id);
                // Each load gets a temporary GameObject that owns its subscription through AddTo,
                // so destroying it after success or error disposes the subscription.
                GameObject obj = new GameObject("Loading:" + id);
                info.Load().Subscribe((AssetBundle ab) => {
                    // Success and error both free the slot, mark the id complete and set progress
                    // to 1, so a failed bundle still ends the wait below. Only success removes the
                    // bundle from AssetBundleStorage, with true passed.
                    threads.Remove(id);
                    complete.Add(id);
                    info.SetProgress(1.0f);
                    AssetBundleStorage.Instance.Remove(info.GetBundleId(), true);
                    if (obj != null) {
                        Destroy(obj);
                    }
                }, (Exception error) => {
                    threads.Remove(id);
                    info.SetProgress(1.0f);
                    complete.Add(id);
                    if (obj != null) {
                        Destroy(obj);
                    }
                }).AddTo(obj);
            }

            //処理完了まで待つ
            while (complete.Count < infos.Count) {
                yield return null;
            }

            // When targets still refers to this list, clearing it empties targets.
            // GetAssetBundleProgress then returns 1 and IsAssetBundleLoading returns false.
            infos.Clear();
            yield break;
        }

        /// <summary>
        /// 問題が起きたのでその場から移動する
        /// </summary>
        public void GoBackMyRoom() {
            // Loads the Room scene with empty args; used as the default error path by Load and by
            // several scene loaders.
            Debug.Log("Load Invalid. Go Back MyRoom.");
            Dictionary<string, object> args = new Dictionary<string, object>();
            SceneManager mgr = Selririx.Framework.ApplicationMonoBehaviour<SceneManager>.Instance;
            mgr.Load(SceneManager.SceneName.Room, args);
        }


        //ここから下にはシーンそれぞれに対応した読み込み画面を書いていく
        public void LoadPreload(Dictionary<string, object> args) {
            // Shows the avatar-style gauge-less loader when the next scene parameter names the
            // field scene.
            bool isForeground = args.ContainsKey("PreloadBrain$SCENE_PARAM_NEXT") && args["PreloadBrain$SCENE_PARAM_NEXT"].ToString() == SceneManager.SceneName.field.ToString();
            CreateLoadingNonGaugePunyu(isForeground);
            //プリロードできない場合はゲームを落とす　リトライで消える想定
            PreloadManagerRoot.Instance.tipsManager.ShowTips(null,
            (Exception error) => {
                // On tips failure, the loader and tips are hidden and Title is loaded with a new
                // empty dictionary. The from-preload flag is written into this method's args, not
                // into the Title arguments.
                Debug.LogError(error);
                LoadingPunyuController punyu = FindObjectOfType<LoadingPunyuController>();
                PreloadManagerRoot.Instance.DisableTipsManager();
                if (punyu != null) {
                    PreloadManagerRoot.Instance.DisableLodingPunyu();
                    punyu = null;
                }
                args["PreloadBrain$SCENE_PARAM_FROM_PRELOAD"] = true;
                SceneManager mgr = Selririx.Framework.ApplicationMonoBehaviour<SceneManager>.Instance;
                mgr.Load(SceneManager.SceneName.Title, new Dictionary<string, object>());
            }, true);
        }


        /// <summary>
        /// Loader for visiting another player's garden: a tips screen starts InnerLoadOtherGarden,
        /// and the gauge shows real bundle progress unless nothing needed downloading on its first
        /// read.
        /// </summary>
        private void LoadOtherGarden(Dictionary<string, object> args) {
            int count = 0;
            float curValue = 0.0f;
            bool isReadNext = false;
            bool isTextureChecking = true;
            getProgressMethod = delegate {
                float progress = GetAssetBundleProgress();
                // Only on the first read: if bundle progress is already 1, the gauge switches to a
                // fake one that adds 0.05–0.1 per read and caps at 1, so five reads of 0.08 give
                // 0.4. Otherwise each later read reports real bundle progress.
                if (count == 0) {
                    if (progress == 1.0f) {
                        isReadNext = true;
                    }
                }
                count++;
                if (isReadNext) {
                    curValue += UnityEngine.Random.Range(0.05f, 0.1f);//進捗を強引に出す
                    if (curValue > 1.0f) {
                        return 1.0f;
                    }
                    return curValue;
                }
                return progress;
            };

            // Cleared before loadingTerm is ever read, so the term reduces to isLoadOtherGarden.
            isTextureChecking = false;

            loadingTerm = delegate {
                return isLoadOtherGarden || isTextureChecking;
            };
            Action<Exception> failed = delegate (Exception error) {
                isLoadOtherGarden = false;
                PreloadManagerRoot.Instance.DisableTipsManager();
                GoBackMyRoom();
            };
            try {
                // A tips failure and an exception from ShowTips both end in failed, which ends the
                // loading term, hides tips and returns to the room.
                PreloadManagerRoot.Instance.tipsManager.ShowTips(() => { StartCoroutine(InnerLoadOtherGarden(args)); }, failed, true);
            } catch (Exception e) {
                PreloadManagerRoot.Instance.DisableTipsManager();
                failed(e);
            }
        }

        /// <summary>
        /// Fetches the host's islands, natural objects, gardens, profile, visitors and flower beds
        /// in parallel, storing each in args under its own key. It then queues the bundles they
        /// reference and marks itself finished.
        /// </summary>
        private IEnumerator InnerLoadOtherGarden(Dictionary<string, object> args) {
            //hostUserIdがない場合自室へ帰る
            if (args["hostUserId"] == null) { GoBackMyRoom(); yield break; }

            bool finish = false;
            // The gauge is created before any bundles for this visit are queued, so its total size
            // comes from whatever targets already holds; the size text is hidden when nothing is
            // pending.
            LoadingPunyuController punyu = CreateLoadingPunyu(GetTotalAssetBundleDonwloadSize(), getProgressMethod, loadingTerm);
            if (!IsAssetBundleLoading) {
                punyu.txtLoadingSize.enabled = false;
                punyu.txtLoadingSizeShadow.enabled = false;
            }
            // Every 200 ms, once the gauge reads at least 0.85 and finish is set, the loading term
            // ends. Each tick calls GetProgress, which also advances the fake gauge, and the
            // subscription lives as long as this GameObject.
            Observable.Interval(new TimeSpan(0, 0, 0, 0, 200)).Subscribe((_) => {
                if (GetProgress >= 0.85) {
                    if (finish) {
                        isLoadOtherGarden = false;
                    }
                }
            }).AddTo(gameObject);

            // Unboxing cast: the value must be stored as a boxed long.
            long hostUserId = (long)args["hostUserId"];

            // 他人の島情報取得
            List<UserIsland> userIslands = new List<UserIsland>();
            UserIslandDao userIslandDao = new UserIslandDao();
            // Errors from each of these requests go to the onError wrapper set by Load.
            userIslandDao.DownloadByUserId(hostUserId,
                delegate (UserIsland[] data) {
                    userIslands.AddRange(data);
                    args["userIslands"] = userIslands;
                }, onError);


            // 自然物取得
            bool isReadyNaturalObjects = false;
            List<UserIslandNaturalObject> userIslandNaturalObjects = new List<UserIslandNaturalObject>();
            UserIslandNaturalObjectDao userIslandNaturalObjectDao = new UserIslandNaturalObjectDao();
            userIslandNaturalObjectDao.DownloadOtherGarden(hostUserId,
                delegate (UserIslandNaturalObject[] data) {
                    userIslandNaturalObjects.AddRange(data);
                    args["userIslandNaturalObjects"] = userIslandNaturalObjects;
                    isReadyNaturalObjects = true;
                }, onError);

            // 他人の庭情報取得
            List<UserGarden> userGardens = new List<UserGarden>();
            UserGardenDao userGardenDao = new UserGardenDao();
            userGardenDao.DownloadByUserId(hostUserId,
                delegate (UserGarden[] res) {
                    userGardens.AddRange(res);
                    args["userGardens"] = userGardens;
                }, onError);

            // 他人プロフィール取得
            OtherUserInformation otherUserInformation = null;
            OtherUserInformationDao otherUserInformationDao = new OtherUserInformationDao();
            otherUserInformationDao.GetProfile(hostUserId,
                delegate (OtherUserInformation data) {
                    otherUserInformation = data;
                    args["otherUserInformation"] = otherUserInformation;
                }, onError);


            // 訪問者情報
            bool isReadyVisitor = false;
            List<UserVisit> userVisits = new List<UserVisit>();
            UserVisitDao userVisitDao = new UserVisitDao();
            userVisitDao.GetOtherVisitor(hostUserId,
            delegate (UserVisit[] data) {
                userVisits.AddRange(data);
                args["userVisits"] = userVisits;
                isReadyVisitor = true;
            }, onError);

            // Flower Bed
            bool isReadyFlowerBed = false;
            Dictionary<long, FlowerBed> usersFlowerBedMap = new Dictionary<long, FlowerBed>();
            UserFlowerBedDao userFlowerBedDao = new UserFlowerBedDao();
            userFlowerBedDao.Request(hostUserId,
                    delegate (FlowerBed[] flowerBedArray) {
                        foreach (FlowerBed flowerBed in flowerBedArray) {
                            // Keyed by ownedIdentifiedItemId; Dictionary.Add throws if two flower
                            // beds share one.
                            usersFlowerBedMap.Add(flowerBed.ownedIdentifiedItemId, flowerBed);
                        }
                        args["usersFlowerBedMap"] = usersFlowerBedMap;
                        isReadyFlowerBed = true;
                    }, onError);


            // Waits until all six results are in. The island and garden lists must also be
            // non-empty, while natural objects, visitors and flower beds only need to have
            // answered.
            yield return new WaitUntil(() =>
            userIslands.Count > 0 && isReadyNaturalObjects && userGardens.Count > 0
            && otherUserInformation != null && isReadyVisitor && isReadyFlowerBed);

            //アセットロード
            List<string> bundleIds = new List<string>();
            userIslandNaturalObjects.ForEach(a => {
                bundleIds.Add(a.GetMasterData().BundleKey);
            });
            userGardens.ForEach(a => {
                bundleIds.Add(a.GetMaster().GetBundleId());
            });

            // finish is set as soon as the bundles are queued, not when they finish downloading;
            // the 200 ms check then ends loading once the gauge reads 0.85 or more.
            LoadAssetBundle(bundleIds, true, delegate (Exception e) {
            });

            finish = true;
            yield break;
        }

        /// <summary>
        /// Same pattern as LoadOtherGarden for another player's room, with a fake gauge that stops
        /// short of 1.
        /// </summary>
        private void LoadOtherRoom(Dictionary<string, object> args) {
            int count = 0;
            float curValue = 0.0f;
            bool isReadNext = false;
            // This local max hides the field of the same name. Once the fake value exceeds 0.85,
            // the gauge holds this random value between 0.90 and 0.98, e.g. 0.93, instead of
            // reaching 1.
            float max = UnityEngine.Random.Range(0.90f, 0.98f);
            getProgressMethod = delegate {
                float progress = GetAssetBundleProgress();
                if (count == 0) {
                    if (progress == 1.0f) {
                        isReadNext = true;
                    }
                }
                count++;
                if (isReadNext) {
                    curValue += UnityEngine.Random.Range(0.05f, 0.1f);//進捗を強引に出す
                    if (curValue > 0.85f) {
                        return max;
                    }
                    return curValue;
                }
                return progress;
            };

            loadingTerm = delegate {
                return isLoadOtherRoom; //取得が全部終わるまで動かす
            };
            Action<Exception> failed = delegate (Exception error) {
                isLoadOtherGarden = false;
                GoBackMyRoom();
                PreloadManagerRoot.Instance.DisableTipsManager();
            };
            try {
                PreloadManagerRoot.Instance.tipsManager.ShowTips(() => { StartCoroutine(InnerLoadOtherRoom(args)); }, failed, true);
            } catch (Exception e) {
                PreloadManagerRoot.Instance.DisableTipsManager();
                failed(e);
            }
        }

        /// <summary>
        /// Initializes data managers, fetches visit permission and the host's profile, then the
        /// room layout and settings, storing each in args, and finally queues each room's prefab
        /// bundle.
        /// </summary>
        private IEnumerator InnerLoadOtherRoom(Dictionary<string, object> args) {

            // Both keys must be present for the indexer; a null value for either returns to the
            // room.
            if (args["roomHostUserId"] == null || args["roomTerritoryId"] == null) { GoBackMyRoom(); yield break; }

            bool finish = false;
            LoadingPunyuController punyu = CreateLoadingPunyu(GetTotalAssetBundleDonwloadSize(), getProgressMethod, loadingTerm);
            if (!IsAssetBundleLoading) {
                punyu.txtLoadingSize.enabled = false;
                punyu.txtLoadingSizeShadow.enabled = false;
            }

            // Same 0.85 check as the garden loader, ending isLoadOtherRoom; the subscription is
            // disposed with this component.
            Observable.Interval(new TimeSpan(0, 0, 0, 0, 200)).Subscribe((_) => {
                if (GetProgress >= 0.85) {
                    if (finish) {
                        isLoadOtherRoom = false;
                    }
                }
            }).AddTo(this);

            //Default用データマネージャ初期化
            Support.Instance.InitDataManagers(true, delegate (Exception err) {
                // A data manager initialization failure hides tips and loads the Title scene.
                PreloadManagerRoot.Instance.DisableTipsManager();
                SceneManager mgr = Selririx.Framework.ApplicationMonoBehaviour<SceneManager>.Instance;
                mgr.Load(SceneManager.SceneName.Title, new Dictionary<string, object>());
            }, null, null, false);

            // Nothing below runs until data managers report initialized.
            yield return new WaitUntil(() => { return Support.CheckDataManagersInit(); });

            long roomHostUserId = (long)args["roomHostUserId"];
            long territoryId = (long)args["roomTerritoryId"];

            // 訪問許可情報取得
            VisitResponse visitResponse = null;
            // Visit permission and profile are requested together. Both must be non-null before
            // continuing, and a territory id of 0 or less then falls back to the host's home id
            // from the profile.
            VisitResponseDao vrDao = new VisitResponseDao();
            vrDao.RequestVisit(roomHostUserId, delegate (VisitResponse data) {
                visitResponse = data;
                args["visitResponse"] = visitResponse;
            }, onError);

            //他人プロフィール取得
            OtherUserInformation otherUserInformation = null;
            OtherUserInformationDao otherUserInformationDao = new OtherUserInformationDao();
            otherUserInformationDao.GetProfile(roomHostUserId,
            delegate (OtherUserInformation data) {
                otherUserInformation = data;
                args["otherUserInformation"] = otherUserInformation;
            }, onError);


            yield return new WaitUntil(() => { return (visitResponse != null && otherUserInformation != null); });

            //指定がない場合ホームのIDを指定
            if (territoryId <= 0) territoryId = otherUserInformation.userProfile.homeId;

            List<UserRoom> userRooms = new List<UserRoom>();
            UserRoomDao userRoomDao = new UserRoomDao();
            userRoomDao.Download(roomHostUserId, territoryId, delegate (OtherUserRoomResponse data) {
                userRooms.AddRange(data.layout);
                args["userRooms"] = userRooms;
                // A missing setting list is logged and replaced by one default UserRoomSetting, so
                // args["userRoomSettings"] is non-null after this callback.
                if (data.setting == null) {
                    Debug.LogError("他人の部屋の設定がありません");
                    data.setting = new List<UserRoomSetting>();
                    data.setting.Add(new UserRoomSetting());
                }
                args["userRoomSettings"] = data.setting;
            }, onError);

            yield return new WaitUntil(() => { return userRooms.Count > 0; });
            // Waits for at least one layout entry. If no room's master is a door, GoBackMyRoom is
            // called, and the coroutine still goes on to queue bundles and set finish.
            if (!Array.Exists(userRooms.ToArray(), obj => { return obj.GetMaster().IsDoor(); })) {
                GoBackMyRoom();
            }

            //アセットロード
            List<string> bundleIds = new List<string>();
            userRooms.ForEach(a => {
                bundleIds.Add(a.GetMaster().GetPrefabBundleId());
            });

            // Download-only queue of each room's prefab bundle; finish follows at once.
            LoadAssetBundle(bundleIds, true, delegate (Exception e) {
            });

            finish = true;
            yield break;
        }

        /// <summary>
        /// Shows a connection-failed popup whose close and OK both run failed. failed sets
        /// outingIsErrorQuit, which ends Loadfield's loading term, hides tips and passes an
        /// ApplicationException to onError.
        /// </summary>
        private void OnOutingFieldLoadError() {
            Action failed = delegate () {
                outingIsErrorQuit = true;
                PreloadManagerRoot.Instance.DisableTipsManager();
                if (onError != null) {
                    onError(new ApplicationException("map load error"));
                }
            };
            PopupManager.Instance.CreateBasicPopup("接続に失敗しました。\n再度実行してください。", failed,
            new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK, failed));
        }

        /// <summary>
        /// Requests field init info and hands the result to onNext. On error it takes the same quit
        /// path as OnOutingFieldLoadError, with no popup.
        /// </summary>
        private void StartGetFieldInitInfo(long fieldId, Action<FieldInitInfoResult> onNext) {
            FieldInitDao fieldInitDao = new FieldInitDao();
            fieldInitDao.GetInitInfo(fieldId, delegate (FieldInitInfoResult initInfo) {
                onNext(initInfo);
            },
            delegate (Exception error) {
                outingIsErrorQuit = true;
                PreloadManagerRoot.Instance.DisableTipsManager();
                if (onError != null) {
                    onError(new ApplicationException("map load error"));
                }
            });
        }

        /// <summary>
        /// Queues the field's bundles and map images. It completes at once when nothing needs
        /// loading and no texture check was asked for; otherwise it installs a combined gauge and
        /// polls until it reaches 1.
        /// </summary>
        private void InnerLoadField(bool isCheckTexture, Field field, FieldInitInfoResult fieldInitInfo, Action onCompleted, LoadingPunyuController punyu, float progressWeight) {
            bool isMapDownloaded = false;
            float mapDownloadProgress = 0.0f;
            // isCheckTexture only chooses the branch below; isTextureChecked is set true before
            // any poll reads it.
            bool isTextureChecked = !isCheckTexture;

            // post process
            Action actionMapDownloadCompleted = delegate () {
                // Runs when the map image download ends, putting the map half of the gauge at 1.
                isMapDownloaded = true;
                mapDownloadProgress = 1.0f;
            };

            // マップダウンロードの進捗システムを初期化
            ProgressContext mapDownloadProgressContext = new ProgressContext(delegate (float progressValue) {
                // The context reports map progress through this callback and messages through the
                // next, which forwards them to the loader when one exists.
                mapDownloadProgress = progressValue;
            }, delegate (string message) {
                if (punyu != null) {
                    punyu.SetProgressMessage(message);
                }
            });

            // Averages bundle and map progress, then places it in the last progressWeight share of
            // the bar. With weight 0.7, bundles 0.5 and map 0.3 give 0.4 × 0.7 + 0.3 = 0.58.
            // Weight 1 gives the plain average, and both halves at 1 give exactly 1.
            Func<float> fnProgressCalculater = delegate () {
                float progress = GetAssetBundleProgress();
                return ((progress + mapDownloadProgress) / 2.0f) * progressWeight + (1.0f - progressWeight);
            };

            FieldMapDownloader fieldMapDownloader;

            // データのダウンロード終了時の処理
            try {
                // ダウンロードするファイル一覧取得
                List<string> bundleIds = new List<string>();
                // Each field object adds two ids, its bundle id with "_disp_png" appended and the
                // bare id; the foreground scene and each additional area add one more.
                List<FieldObject> fieldObject = ServerMasterManager.Instance.GetFieldObject();
                fieldObject.ForEach(a => {
                    bundleIds.Add(a.bundleId + "_disp_png");
                    bundleIds.Add(a.bundleId);
                });
                bundleIds.Add(fieldInitInfo.result.ForegroundSceneBundleId);
                foreach (AdditionalArea additionalArea in fieldInitInfo.result.additionalAreas) {
                    bundleIds.Add(additionalArea.bundleId);
                }

                Debug.Log("[PreloadManager] bundleIds count : " + bundleIds.Count);

                // The downloader's maximum progress value goes into the context total and, below,
                // into the byte total shown by the gauge.
                fieldMapDownloader = new FieldMapDownloader(field, fieldInitInfo.result);
                mapDownloadProgressContext.AddMaxValue(  fieldMapDownloader.GetMaxProgressValue());

                if (!isDefaultTips) {
                    PreloadManagerRoot.Instance.tipsManager.defaultTexture = null;
                }

                //Tipsを表示できない場合の処理
                PreloadManagerRoot.Instance.tipsManager.ShowTips(delegate () {
                    // The map image download starts only once tips are shown; a download error
                    // shows the retry popup.
                    StartCoroutine(fieldMapDownloader.StartDownloadMapImage(mapDownloadProgressContext, actionMapDownloadCompleted, delegate (string _) {
                        OnOutingFieldLoadError();
                    }));
                }, delegate (Exception error) {
                    // A tips failure hides tips, ends the loading term through outingIsErrorQuit
                    // and passes the error on.
                    PreloadManagerRoot.Instance.DisableTipsManager();
                    outingIsErrorQuit = true;
                    if (onError != null) {
                        onError(error);
                    }
                }, true);

                // AssetBundleをロードするコルーチンを走らせる
                LoadAssetBundle(bundleIds, true, delegate (Exception e) { });

                // 総サイズを取得
                long totalDownloadValue = GetTotalAssetBundleDonwloadSize() + mapDownloadProgressContext.MaxValue;

                // Set before any poll runs, so the completion check below waits only on the gauge.
                isTextureChecked = true;

                // AssetBundleチェック中にテクスチャ更新処理を行うので、
                // "テクスチャチェック終了"イベント及びAssetBundleダウンロード終了イベント後にも、
                // まだAssetBundleのロードが終わっていない場合はここでロード待機する
                // テクスチャチェック中に更新があった場合もマップロード待機する
                isMapDownloaded = !fieldMapDownloader.LazyCheckModified();

                // finish load data
                bool isPreloadRequired = IsAssetBundleLoading || !isMapDownloaded;
                // Loading is required when bundles are pending or LazyCheckModified reported a
                // change; the map then counts as not downloaded until actionMapDownloadCompleted
                // runs. With neither, and no texture check asked for, the else branch completes at
                // once.
                if (isPreloadRequired || isCheckTexture) {
                    if (isPreloadRequired) {
                        // The background is toggled only when something must actually download.
                        PreloadManagerRoot.Instance.tipsManager.ToggleBGAppearance(true);
                    }

                    // プログレスバーの計算メソッドを上書き
                    getProgressMethod = fnProgressCalculater;

                    if (punyu == null) {
                        // A new loader gets total 0 when only a texture check applies; a loader
                        // passed in through args just has its total updated.
                        punyu = CreateLoadingPunyu(isPreloadRequired ? totalDownloadValue : 0, fnProgressCalculater, loadingTerm);
                    } else {
                        punyu.SetTotalDownloadSize(totalDownloadValue);
                    }
                    if (!isMapDownloaded) {
                        mapDownloadProgressContext.SetProgressMessage(PROGRESS_PRIORITY, "イベントデータをダウンロード中");
                    }

                    //ロードが完了するまで永久に監視するスレッドを走らせる
                    Observable.Interval(new TimeSpan(0, 0, 0, 0, 500)).Subscribe((_) => {
                        // Polled every 500 ms for the life of this GameObject and not disposed
                        // here, so onCompleted and EndProgress run again on each tick while the
                        // gauge stays at 1; onCompleted must tolerate repeats. GetProgress reads
                        // the shared getProgressMethod, so a later load that replaces it changes
                        // what this check sees.
                        if (GetProgress >= 1.0f) {
                            if (isTextureChecked) {
                                //テクスチャチェック完了
                                mapDownloadProgressContext.EndProgress(PROGRESS_PRIORITY);
                                onCompleted();
                            }
                        }
                    }).AddTo(gameObject);
                } else {
                    // Nothing to load: the progress message ends and completion is reported
                    // synchronously.
                    mapDownloadProgressContext.EndProgress(PROGRESS_PRIORITY);
                    onCompleted();
                }
            } catch (Exception ex) {
                // Any exception still ends the progress message and calls onCompleted, then sets
                // outingIsErrorQuit, which also ends Loadfield's term.
                mapDownloadProgressContext.EndProgress(PROGRESS_PRIORITY);
                Debug.LogError(ex);
                onCompleted();
                outingIsErrorQuit = true;
            }
        }

        /// <summary>
        /// Reached through Load for the "field" scene; reads its options from args and starts the
        /// field load once init info arrives.
        /// </summary>
        public void Loadfield(Dictionary<string, object> args) {
            outingIsErrorQuit = false;
            // Unboxing casts need exact types: the field id must be a boxed long, and
            // progressWeight below a boxed float.
            long fieldId = (long)args[PhotonUtil.FieldId];
            // The texture check runs unless the noCheckTexture key is present, whatever its value.
            bool checkTexture = !args.ContainsKey("noCheckTexture");
            float progressWeight = 1.0f;
            object outValue;
            if (args.TryGetValue("progressWeight", out outValue)) {
                progressWeight = (float)outValue;
            }
            
            LoadingPunyuController punyu = null;
            // A loader passed in is reused instead of creating a new one.
            if (args.TryGetValue("punyu", out outValue)) {
                punyu = (LoadingPunyuController) outValue;
            }
            
            // isDefaultTips keeps its earlier value when the key is absent.
            if (args.TryGetValue("isDefaultTips", out outValue)) {
                isDefaultTips = (bool)outValue;
            }

            List<Field> fields = ServerMasterManager.Instance.GetField();
            Field field = fields.Find((a) => { return a.id == fieldId; });
            // An unknown field id shows the retry popup and starts nothing.
            if (field == null) {
                Debug.LogError("-- field not found:" + fieldId);
                OnOutingFieldLoadError();
                return;
            }

            bool loading = true;
            // Loading goes on until InnerLoadField reports completion or an error sets
            // outingIsErrorQuit.
            loadingTerm = delegate {
                return !outingIsErrorQuit && loading;
            };
            
            StartGetFieldInitInfo(field.id, delegate(FieldInitInfoResult initInfo) {
                Debug.Log("initInfo = " + initInfo);
                // Init info is stored in args before the field load starts.
                args["initInfo"] = initInfo;              
                InnerLoadField(checkTexture, field, initInfo, () => { loading = false; }, punyu, progressWeight);
                
            });

        }

        /// <summary>
        /// Runs full or player-only data initialization behind its own gauge, scaled by weight, and
        /// reports to the listener. A loader is created only when none is passed in, and only that
        /// one is hidden again when done.
        /// </summary>
        public void StartLoadRoomData(bool isIniailizeAll, RoomLoadListener listener, LoadingPunyuController punyu, float weight = 0.3f){
            // Makes a following LoadRoom call return at once.
            fromTitle = true;
            bool isPunyuCreated = false;
            float progressValue = 0.0f;
            ProgressContext progress = new ProgressContext(delegate (float p) {
                progressValue = p;
            }, delegate (string message) {
                if (punyu != null) {
                    punyu.SetProgressMessage(message);
                }
            });
            bool loading = true;
            Func<float> progressCalculater = () => {
                // With the default weight, a context value of 0.5 shows as 0.5 × 0.3 = 0.15.
                return progressValue * weight;
            };
            Func<bool> loadingCalculator = () => {
                return loading;
            };
            Action finish = delegate () {
                loading = false;
                //プログレスを完了値にする
                progress.Notify((long)((progress.MaxValue*weight) + 1));
                if (isPunyuCreated) {
                    PreloadManagerRoot.Instance.DisableLodingPunyu();
                }
            };
            loadingTerm = loadingCalculator;
            getProgressMethod = progressCalculater;
            if (punyu == null) {
                isPunyuCreated = true;
                // Created with a nominal total of 100 and with the size text hidden.
                punyu = CreateLoadingPunyu(100L, progressCalculater, loadingCalculator);
				punyu.LoadingSizeEnabled = false;
            }

            // OnStart runs synchronously before the coroutine starts; isIniailizeAll false asks
            // for player-only checking.
            listener.OnStart();
            StartCoroutine(InitializeDataManager(isIniailizeAll, progress, () => {
                listener.OnComplete();
                finish();
            }, (Exception ex) => {
                listener.OnError(ex);
                finish();
            }, !isIniailizeAll));
        }

        /// <summary>
        /// Yields the Support.StartInitialize routine, passing false as its first argument and the
        /// given progress context. On success it sends the device token before calling onComplete.
        /// </summary>
        private IEnumerator InitializeDataManager(bool isForce, ProgressContext progress, Action onComplete, Action<Exception> onError, bool isCheckPlayerOnly = false) {
            yield return Support.StartInitialize
            (
               false,
               () => {
                   SendDeviceToken();
                   onComplete();
               },
               delegate (Exception error) {
                   onError(error);
               },
               progress,
               isCheckPlayerOnly
            );
        }

        /// <summary>
        /// Registers the push token only if game or friend notifications are on and the plugin
        /// returns a non-empty token that differs from the one in UserSettings; this method does
        /// not store the new token itself.
        /// </summary>
        public static void SendDeviceToken() {
            UserPreference pref = UserDataManager.Instance.GetPreference();
            Notification notif = pref.notification;
            if (notif.game || notif.friend) {
                string token = ColomePluginUtil.CallGetDeviceToken();
                if (!string.IsNullOrEmpty(token)) {
                    if (token != UserSettings.GetDeviceToken()) {
                        PushNotifySubscribeDao pnsDao = new PushNotifySubscribeDao();
                        pnsDao.Request(token);
                    }
                }
            }
        }

        /// <summary>
        /// Own-room loader: returns at once after StartLoadRoomData; otherwise shows tips that
        /// start InnerLoadRoom and a fake gauge that waits on allFinishRoom.
        /// </summary>
        private void LoadRoom(Dictionary<string, object> args) {
            if (fromTitle) { return; }
            Action<Exception> failed = delegate (Exception error) {
                isLoadRoom = false;
                PreloadManagerRoot.Instance.DisableTipsManager();
                GoBackMyRoom();
            };
            try {
                PreloadManagerRoot.Instance.tipsManager.ShowTips(() => { StartCoroutine(InnerLoadRoom(args)); }, failed, true);

                float rdm = UnityEngine.Random.Range(min, max);
                float curValue = 0.0f;
                // Adds 0.02–0.7 per read. Once the sum passes min (0.85) it holds rdm from [0.85,
                // 0.95] until allFinishRoom, then returns 1. For example, reads of 0.4 and 0.5
                // show 0.4, then the sum 0.9 passes 0.85 and rdm is shown.
                getProgressMethod = delegate {
                    curValue += UnityEngine.Random.Range(0.02f, 0.7f);
                    if (curValue > min) {
                        if (allFinishRoom) {
                            return 1.0f;
                        }
                        return rdm;
                    }
                    return curValue;
                };
                loadingTerm = delegate {
                    return isLoadRoom;//取得が全部終わるまで動かす
                };
                var punyu = CreateLoadingPunyu(GetTotalAssetBundleDonwloadSize(), getProgressMethod, loadingTerm);
                punyu.txtLoadingSize.enabled = false;
                punyu.txtLoadingSizeShadow.enabled = false;

                // fromTitle is false on this path, since a true flag returned earlier; the catch
                // path records true instead.
                args["fromTitle"] = fromTitle;
                fromTitle = false;
            } catch (Exception e) {
                PreloadManagerRoot.Instance.DisableTipsManager();
                failed(e);
                args["fromTitle"] = true;
            }
        }

        /// <summary>
        /// Forces data manager initialization, and a failure loads Title. Once managers report
        /// ready, it lets the gauge reach 1 and ends the room loading term.
        /// </summary>
        private IEnumerator InnerLoadRoom(Dictionary<string, object> args) {
            //Default用データマネージャ初期化
            Support.Instance.InitDataManagers(true, delegate (Exception err) {
                PreloadManagerRoot.Instance.DisableTipsManager();
                SceneManager mgr = Selririx.Framework.ApplicationMonoBehaviour<SceneManager>.Instance;
                mgr.Load(SceneManager.SceneName.Title, new Dictionary<string, object>());
            }, null, null, false);

            yield return new WaitUntil(() => { return Support.CheckDataManagersInit(); });
            allFinishRoom = true;
            isLoadRoom = false;
            yield break;
        }

        /// <summary>
        /// Queues bundles for the player's rooms and interior items behind a real bundle gauge;
        /// loading ends on the first 500 ms tick that reads at least 1.
        /// </summary>
        private void LoadRoomEdit(Dictionary<string, object> args) {
            bool loading = true;
            Func<float> getProgress = delegate () {
                return GetAssetBundleProgress();
            };
            Func<bool> loadingTerm = delegate () {
                return loading;
            };
            // Published before queueing, so IsLoading is true from here.
            this.loadingTerm = loadingTerm;

            try {
                //アセットロード
                List<string> bundleIds = new List<string>();
                List<UserRoom> rooms = UserDataManager.Instance.GetRoom();
                rooms.ForEach(a => {
                    bundleIds.Add(a.GetMaster().GetBundleId());
                });
                List<OwnedInteriorItem> interiors = UserDataManager.Instance.GetInteriorItem();
                interiors.ForEach(a => {
                    bundleIds.Add(a.GetMaster().GetPrefabBundleId());
                });

                LoadAssetBundle(bundleIds, true, delegate (Exception e) {
                });

                Action<Exception> failed = delegate (Exception error) {
                    isLoadOtherGarden = false;
                    GoBackMyRoom();
                    PreloadManagerRoot.Instance.DisableTipsManager();
                };
                PreloadManagerRoot.Instance.tipsManager.ShowTips(() => { Debug.Log("Tips PreloadRoomEdit"); }, failed, true);

                // Created after queueing, so the total covers this screen's bundles; the size text
                // is hidden when nothing is pending.
                var punyu = CreateLoadingPunyu(GetTotalAssetBundleDonwloadSize(), getProgress, loadingTerm);
                if (!IsAssetBundleLoading) {
                    punyu.txtLoadingSize.enabled = false;
                    punyu.txtLoadingSizeShadow.enabled = false;
                }

                // The gauge reaches 1 when targets is empty or each queued bundle has finished.
                Observable.Interval(new TimeSpan(0, 0, 0, 0, 500)).Subscribe((_) => {
                    if (GetProgress >= 1.0f) {
                        loading = false;
                    }
                }).AddTo(gameObject);
            } catch (Exception) {
                // On any exception, tips are hidden and loading ends at once.
                PreloadManagerRoot.Instance.DisableTipsManager();
                loading = false;
            }
        }

        /// <summary>
        /// Queues the prefab and bundle ids of every catalog item of the GachaSeries in
        /// args["info"], plus the background image URL as a bundle id. A gauge is shown only when
        /// something is pending.
        /// </summary>
        private void LoadGachaDetail(Dictionary<string, object> args) {
            bool loading = true;
            Func<float> getProgress = delegate () {
                return GetAssetBundleProgress();
            };
            Func<bool> loadingTerm = delegate () {
                return loading;
            };
            this.loadingTerm = loadingTerm;

            try {
                //アセットロード
                List<string> bundleIds = new List<string>();
                // as yields null for a value of another type, and the dereference below then
                // throws; that, like a missing key, is logged by the catch, which ends loading.
                GachaSeries series = args["info"] as GachaSeries;
                List<GachaSeriesCatalog> catalogs = series.GetCatalog();
                if (catalogs != null) {
                    catalogs.ForEach(a => {
                        bundleIds.Add(a.GetItemMaster().GetPrefabBundleId());
                        bundleIds.Add(a.GetItemMaster().GetBundleId());
                    });
                    if (!string.IsNullOrEmpty(series.backgroundImageUrl)) {
                        bundleIds.Add(series.backgroundImageUrl);
                    }

                    LoadAssetBundle(bundleIds, true, delegate (Exception e) {
                    });

                    // With nothing pending, loading ends at once and no loader is created.
                    if (IsAssetBundleLoading) {
                        CreateLoadingPunyu(GetTotalAssetBundleDonwloadSize(), getProgress, loadingTerm);
                        Observable.Interval(new TimeSpan(0, 0, 0, 0, 500)).Subscribe((_) => {
                            if (GetProgress >= 1.0f) {
                                loading = false;
                            }
                        }).AddTo(gameObject);
                    } else {
                        loading = false;
                    }
                } else {
                    loading = false;
                }
            } catch (Exception ex) {
                Debug.LogError(ex);
                loading = false;
            }
        }

        /// <summary>
        /// Own-garden loader: tips start InnerLoadGarden, the visitor list is refreshed in the
        /// local database, and a slow fake gauge waits for allFinish.
        /// </summary>
        private void LoadGarden(Dictionary<string, object> args) {
            bool isTextureChecking = true;
            Action<Exception> failed = delegate (Exception error) {
                isLoadGarden = false;
                PreloadManagerRoot.Instance.DisableTipsManager();
                GoBackMyRoom();
            };
            try {
                PreloadManagerRoot.Instance.tipsManager.ShowTips(() => { StartCoroutine(InnerLoadGarden(args)); }, failed, true);
            } catch (Exception e) {
                PreloadManagerRoot.Instance.DisableTipsManager();
                failed(e);
            }

            // 訪問者情報
            UserVisitDao userVisitDao = new UserVisitDao();
            // Replaces every stored UserVisit row with the response, then stores the result of
            // GetDataSync with a null argument in args under visitor_response.
            userVisitDao.GetVisitor(delegate (UserVisit[] res) {
                Rdb.Instance.DeleteAll<UserVisit>();
                Rdb.Instance.InsertDataAll<UserVisit>(res.ToList());
                args["visitor_response"] = Rdb.Instance.GetDataSync<UserVisit>(null);
            });

            // Cleared before loadingTerm is ever read, so the term reduces to isLoadGarden.
            isTextureChecking = false;

            float rdm = UnityEngine.Random.Range(min, max);
            float curValue = 0.0f;
            getProgressMethod = delegate {
                // Adds 0.01–0.03 per read, so passing 0.85 takes about 29 to 86 reads. After that
                // it holds rdm until allFinish, then returns 1.
                curValue += UnityEngine.Random.Range(0.01f, 0.03f);
                if (curValue > min) {
                    if (allFinish) {
                        return 1.0f;
                    }
                    return rdm;
                }
                return curValue;
            };
            loadingTerm = delegate {
                return isLoadGarden || isTextureChecking;//取得が全部終わるまで動かす
            };
            var punyu = CreateLoadingPunyu(GetTotalAssetBundleDonwloadSize(), getProgressMethod, loadingTerm);
            // The size text is hidden because this gauge is not byte-based.
            punyu.txtLoadingSize.enabled = false;
            punyu.txtLoadingSizeShadow.enabled = false;
        }

        /// <summary>
        /// Forces data manager initialization, and a failure loads Title. Once managers report
        /// ready, it lets the gauge reach 1 and ends the garden loading term.
        /// </summary>
        private IEnumerator InnerLoadGarden(Dictionary<string, object> args) {
            //Default用データマネージャ初期化
            Support.Instance.InitDataManagers(true, delegate (Exception err) {
                PreloadManagerRoot.Instance.DisableTipsManager();
                SceneManager mgr = Selririx.Framework.ApplicationMonoBehaviour<SceneManager>.Instance;
                mgr.Load(SceneManager.SceneName.Title, new Dictionary<string, object>());
            }, null, null, false);

            yield return new WaitUntil(() => { return Support.CheckDataManagersInit(); });
            allFinish = true;
            isLoadGarden = false;
            yield break;
        }

        /// <summary>
        /// Queues the player's garden prefab bundles behind a real bundle gauge; unlike
        /// LoadRoomEdit, the loader and the poll start before queueing.
        /// </summary>
        private void LoadGardenEdit(Dictionary<string, object> args) {
            Debug.LogWarning("Preload gardenedit");
            bool loading = true;
            Func<float> getProgress = delegate () {
                return GetAssetBundleProgress();
            };
            Func<bool> loadingTerm = delegate () {
                return loading;
            };
            Action<Exception> failed = delegate (Exception error) {
                isLoadOtherGarden = false;
                GoBackMyRoom();
                PreloadManagerRoot.Instance.DisableTipsManager();
            };
            PreloadManagerRoot.Instance.tipsManager.ShowTips(() => { Debug.Log("Tips PreloadGardenEdit"); }, failed, true);

            // The total size is read before LoadAssetBundle below runs, so it reflects whatever
            // targets held beforehand.
            var punyu = CreateLoadingPunyu(GetTotalAssetBundleDonwloadSize(), getProgress, loadingTerm);
            if (!IsAssetBundleLoading) {
                punyu.txtLoadingSize.enabled = false;
                punyu.txtLoadingSizeShadow.enabled = false;
            }

            // The first 200 ms tick comes after this method returns, by which time targets holds
            // this screen's queue; loading ends once the gauge reads 1.
            Observable.Interval(new TimeSpan(0, 0, 0, 0, 200)).Subscribe((_) => {
                if (GetProgress >= 1.0f) {
                    loading = false;
                }
            }).AddTo(gameObject);
            // Reassigns the same delegate CreateLoadingPunyu already published.
            this.loadingTerm = loadingTerm;

            try {
                //アセットロード
                List<string> bundleIds = new List<string>();
                List<UserGarden> gardens = UserDataManager.Instance.GetGarden();
                gardens.ForEach(a => {
                    bundleIds.Add(a.GetMaster().GetPrefabBundleId());
                });

                LoadAssetBundle(bundleIds, true, delegate (Exception e) {
                });
            } catch (Exception) {
                // An exception while collecting ids only ends loading; the tips and loader are
                // left as they are.
                loading = false;
            }
        }
    }
}
