/*
 * Builds and drives one profile-screen mannequin. On Awake it creates a base transform under
 * itself, gives it a 2D box collider child and adds a per-frame tap check that fires the tap
 * callback when a left click hits that collider through the overlap camera. A caller sets the
 * camera, then calls LoadManekinController to take a ManekinController from ManekinManager. It
 * then starts one of the Set...Avatar coroutines, which wait for server master data and a
 * controller, load the look, place it under the base transform and start the chosen motion.
 * ShowManekin waits for that load before reparenting the base transform, and ReturnManekin hands
 * the mannequins back and destroys this object.
 */
using UnityEngine;
using System;
using System.Collections;
using Selririx.Pocoran.Models;
using Selririx.Framework;
using UniRx;
using UniRx.Triggers;
using System.Collections.Generic;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;

namespace Selririx.Pocoran.Controller {
    public class ManekinProfileController : CustomMonoBehaviour {
        /// <summary>
        /// Public name of the collider child object created in Awake.
        /// </summary>
        public const string ManekinColiderObjectName = "ManekinCollider";

        private const string DefaultManekinSortingLayerName = "ui_high";
        private const int DefaultManekinSortingOrder = 0;
        public static readonly float MAX_IDLE_SECOND = 1.2f;
        /// <summary>
        /// Idle motion starts once this timer passes MAX_IDLE_SECOND (1.2); the field is static, so
        /// every controller instance reads and advances the same counter.
        /// </summary>
        private static float currentIdleSecond;

        //*******************************************
        // 変数
        //*******************************************
        /// <summary>
        /// マネキンを利用した処理が終了したかどうか
        /// ここでtrueに変更する
        /// </summary>
        public bool isValidManekinTap = true;

        private Camera overlapCamera;
        private Transform manekinBaseTrans;
        private ManekinController manekinController;
        public ManekinController Manekin {
            get { return this.manekinController; }
        }
        private ManekinController manekinSub;
        public ManekinController ManekinSub {
            get { return this.manekinSub; }
        }
        /// <summary>
        /// True while an idle motion started by InnerApplyIdlingMotion is playing; it blocks a
        /// second start until the motion's completion callback clears it, and StopMotion clears it
        /// as well.
        /// </summary>
        private bool isPlayingMotion;
        /// <summary>
        /// Set once the player's compressed texture is known to be ready, either from
        /// ManekinProfileManager's flag or from the check started in SetPlayerAvatar; ShowManekin
        /// waits on it for the player mannequin.
        /// </summary>
        private bool isPlayerCompressTextureLoaded;
        public BoxCollider2D manekinCollider;
        public string manekinSortingLayerName = DefaultManekinSortingLayerName;
        public int manekinSortingOrder = DefaultManekinSortingOrder;
        /// <summary>
        /// Holder object that owns the idle-motion subscriptions through AddTo, so destroying it in
        /// StopMotion disposes them.
        /// </summary>
        private GameObject playingMotionObj;
        private System.Action manekinTapCallback;
        /// <summary>
        /// Set only after the player's own data loads in InnerSetPlayerAvatar; while true,
        /// ShowManekin also waits for the compressed texture flag.
        /// </summary>
        private bool isPlayerManekinLoaded;

        public bool isLoadManekinFinished {
            get;
            private set;
        }
        public bool isShowingManekin {
            get;
            private set;
        }

        public MotionType motionType = MotionType.Idle;
        /// <summary>
        /// True until the first idle motion after a load has started; InitLoadAvatar sets it and
        /// the value is passed to PlayIdlingMotionOnce.
        /// </summary>
        private bool isFirstMotion;
        public enum MotionType {
            Idle,
            Run
        }

        /// <summary>
        /// 選択可能かどうか、プロフィールシステム中に他の画面に行った際は true
        /// </summary>
        public bool isAvalable { get; set; }

        //*******************************************
        // メソッド
        //*******************************************
        private void Awake() {
            // The base object created below copies this layer.
            this.gameObject.layer = LayerMask.NameToLayer("Overlap");

            //マネキン初期化
            this.manekinBaseTrans = new GameObject("ManekinObjectBase").transform;
            this.manekinBaseTrans.SetParent(this.transform);
            this.manekinBaseTrans.localScale = Vector3.one;
            this.manekinBaseTrans.gameObject.layer = gameObject.layer;


            //マネキン用のコライダー生成
            this.manekinCollider = new GameObject(ManekinColiderObjectName).AddComponent<BoxCollider2D>();
            this.manekinCollider.transform.SetParent(this.manekinBaseTrans);
            // Tap area is a 2.2 by 3.2 unit box, offset 0.08 right and 1.33 up from the base
            // origin.
            this.manekinCollider.size = new Vector2(2.2f, 3.2f);
            this.manekinCollider.transform.localPosition = new Vector3(0.08f, 1.33f, 0.0f);

            // Runs every frame, but acts only on a left-button press while taps are enabled and
            // the mannequin is shown.
            this.UpdateAsObservable().Where(_ =>
                this.isValidManekinTap &&
                this.isShowingManekin &&
                Input.GetMouseButtonDown(0)
                ).Subscribe(_ => {
                    // Without a camera from SetCamera, the screen point cannot be converted, so
                    // the press is ignored.
                    if (this.overlapCamera == null) {
                        return;
                    }

                    var touchWorldPoint = this.overlapCamera.ScreenToWorldPoint(Input.mousePosition);
                    // OverlapPointAll returns every 2D collider at that world point, including
                    // those of other objects, so the loop picks out this collider by comparing
                    // instance ids.
                    var touchObjList = Physics2D.OverlapPointAll((Vector2)touchWorldPoint);
                    if (touchObjList != null) {
                        foreach (var touchObj in touchObjList) {
                            if (this.manekinCollider == null || touchObj == null) {
                                continue;
                            }
                            if (this.manekinCollider.gameObject.GetInstanceID() == touchObj.gameObject.GetInstanceID()) {
                                if (this.manekinTapCallback != null) {
                                    this.manekinTapCallback();
                                }
                            }
                        }
                    }
                });
            isAvalable = true;
        }

        public void SetCamera(Camera camera) {
            this.overlapCamera = camera;
        }

        /// <summary>
        /// Picks the ManekinController this profile will use and marks the profile unavailable. It
        /// returns false and leaves manekinController unchanged when no mannequin is free.
        /// </summary>
        public bool LoadManekinController(bool others) {
            if (!others) {
                // For the player, profileManekin is used without Hold and is given the player
                // mannequin's texture.
                this.manekinController = ManekinManager.Instance.profileManekin;
                this.manekinController.TextureController.ManekinTexture = ManekinManager.Instance.player.TextureController.ManekinTexture;
            } else {
                var others_ctrl = ManekinManager.Instance.profileManekin;
                if (others_ctrl.isAvalable) {
                    others_ctrl.Hold();
                    this.manekinController = others_ctrl;
                } else {
                    // Falls back to the first entry of the others list whose isAvalable is true.
                    var manekinCtrl = ManekinManager.Instance.others.Find(manekin => manekin.isAvalable);
                    if (manekinCtrl != null) {
                        manekinCtrl.Hold();
                        this.manekinController = manekinCtrl;
                    } else {
                        Debug.LogWarning("プロフィールに使用できるマネキンがありません");
                        // Returning here skips the isAvalable change below.
                        return false;
                    }
                }
            }
            isAvalable = false;
            return true;
        }
        /// <summary>
        /// Resolves whether the player's compressed texture is ready, then starts
        /// InnerSetPlayerAvatar, which waits on that flag.
        /// </summary>
        public void SetPlayerAvatar() {
            // 基本的には ManekinProfileManager で読み込み済みになっているので
            // その状況から値を取ってくる
            if (ManekinProfileManager.Instance.isPlayerCompressTextureLoaded) {
                this.isPlayerCompressTextureLoaded = true;
            }
            // アイテムブックなどで ManekinProfileManager での読込が行われていない場合は ab / db を再度ロードする
            // エラー処理はここではしない
            if (!this.isPlayerCompressTextureLoaded) {
                // In the Room scene the check is started here; the success and error paths both
                // set the flag, so the wait ends once the check reports back. In other scenes the
                // texture counts as ready at once.
                if (Util.ColomeUtil.IsScene(SceneManager.SceneName.Room)) {
                    System.Action check_texture = () => {
                        this.isPlayerCompressTextureLoaded = true;
                    };
                    ManekinProfileManager.Instance.CheckPlayerCompressTextureLoaded(check_texture, check_texture);

                } else {
                    this.isPlayerCompressTextureLoaded = true;
                }
            }

            StartCoroutine(InnerSetPlayerAvatar());
        }
        private IEnumerator InnerSetPlayerAvatar() {
            InitLoadAvatar();

            // Waits until server master data is initialised, a controller has been loaded and the
            // texture flag is set.
            yield return new WaitUntil(() => IsProfileManekinInit() && this.isPlayerCompressTextureLoaded);

            //データベースの変動に対応するために一度毎回取得する
            this.manekinController.SetOwnedUserData(0, () => {
                this.isPlayerManekinLoaded = true;
                FinishLoadAvatar();
            }, (e) => {
                Debug.LogError("Profile Player Avatar Load Error");
            });

            // A sub mannequin, when present, is placed on the same base after its data loads,
            // scaled to 0.6 and moved 1.4 units to the right.
            if (this.manekinSub != null) {
                this.manekinSub.SetOwnedSubUserData(() => {
                    this.manekinSub.Put(manekinBaseTrans, false, manekinSortingLayerName, manekinSortingOrder);
                    this.manekinSub.Manekin.transform.localScale = new Vector3(0.6f, 0.6f, 1.0f);
                    this.manekinSub.Manekin.transform.localPosition = new Vector3(1.4f, 0.0f, 0.0f);
                }, null);
            }
        }

        /// <summary>
        /// Loads another user's look from the user id and outfit; the optional album id is passed
        /// through to SetOtherUserData.
        /// </summary>
        public void SetOtherAvatar(long userId, UserOutfit outfit, long? outfitAlbumId = null) {
            StartCoroutine(InnerSetOtherAvatar(userId, outfit, outfitAlbumId));
        }
        private IEnumerator InnerSetOtherAvatar(long userId, UserOutfit outfit, long? outfitAlbumId = null) {
            InitLoadAvatar();

            yield return new WaitUntil(IsProfileManekinInit);

            this.manekinController.SetOtherUserData(userId, outfit, () => {
                FinishLoadAvatar();
            }, (e) => {
                Debug.LogError("Profile Other Avatar Load Error : " + e);
            }, outfitAlbumId);
        }

        /// <summary>
        /// Loads the look from a URL and follows the same wait and finish steps as the other
        /// loaders.
        /// </summary>
        public void SetAvatarUrl(string url, UserOutfit outfit) {
            StartCoroutine(InnerSetAvatarUrl(url, outfit));
        }
         private IEnumerator InnerSetAvatarUrl(string url, UserOutfit outfit) {
            InitLoadAvatar();

            yield return new WaitUntil(IsProfileManekinInit);

            this.manekinController.InitPlayerForUrl(url, outfit, () => {
                FinishLoadAvatar();
            }, (e) => {
                Debug.LogError("InitPlayerForUrl Error : " + url);
            });
        }

        /// <summary>
        /// Avatarの初期化
        /// </summary>
        private void InitLoadAvatar() {
            // Clearing both flags keeps taps off and makes ShowManekin wait for the new load.
            isFirstMotion = true;
            this.isLoadManekinFinished = false;
            this.isShowingManekin = false;
        }
        private bool IsProfileManekinInit() {
            // True once server master data is ready and LoadManekinController has set a
            // controller.
            return ServerMasterManager.Instance.IsInit() && this.manekinController != null;
        }
        private void FinishLoadAvatar() {
            // Places the loaded mannequin under the base transform with the current sorting layer
            // and order before marking the load finished.
            this.manekinController.Put(this.manekinBaseTrans, true, manekinSortingLayerName, manekinSortingOrder);
            this.isLoadManekinFinished = true;

            // モーションは Manekin の読込が完了してから
            switch (this.motionType) {
            // Idle starts the repeating timer loop; Run hands off to PlayerManager with no
            // callback.
            case MotionType.Idle:
                ApplyIdlingMotion();
                break;
            case MotionType.Run:
                PlayerManager.Instance.PlayRun(this.manekinController, null);
                break;
            }
        }

        /// <summary>
        /// idlingモーションを変更し再生
        /// </summary>
        private void ApplyIdlingMotion() {
            // Starting the timer at 0.7 against the 1.2 threshold makes the first idle motion
            // begin about 0.5 seconds after the load.
            currentIdleSecond = 0.7f;
            this.playingMotionObj = new GameObject("UpdatingMotion");
            this.playingMotionObj.transform.SetParent(this.transform);
            // The coroutine only sets up two subscriptions and ends at once; AddTo ties their
            // lifetime to the holder object.
            Observable.FromCoroutine(() => InnerApplyIdlingMotion()).Subscribe().AddTo(this.playingMotionObj);
        }
        private IEnumerator InnerApplyIdlingMotion() {
            // The first stream advances the shared timer by each frame's time.
            this.UpdateAsObservable().Subscribe(_ => {
                currentIdleSecond += Time.deltaTime;
            }).AddTo(this.playingMotionObj);
            // The second stream starts one motion when the timer passes the limit, no motion is
            // playing and the controller reports Used(). The completion callback clears the flag
            // and resets the timer to 0, so the next motion starts about 1.2 seconds after the
            // previous one ends.
            this.UpdateAsObservable().Where(_ =>
                currentIdleSecond > MAX_IDLE_SECOND
            ).Where(_ =>
                !this.isPlayingMotion &&
                this.manekinController.Used()
            ).Subscribe(_ => {
                this.isPlayingMotion = true;
                PlayerManager.Instance.PlayIdlingMotionOnce(this.manekinController, () => {
                    this.isPlayingMotion = false;
                    currentIdleSecond = 0.0f;
                }, false, isFirstMotion, true);
                // Only the first motion after a load is flagged as the first.
                if (isFirstMotion) {
                    isFirstMotion = false;
                }
            }).AddTo(this.playingMotionObj);
            yield break;
        }


        /// <summary>
        /// マネキンを非表示にして、シーンを離れても問題ないように状態をリセットする
        /// </summary>
        public void ReturnManekin(bool unused_unload = true) {
            if (unused_unload) {
                // Releaseの際は忘れずここを呼ぶ
                Resources.UnloadUnusedAssets();
            }

            this.StopMotion();
            this.isShowingManekin = false;

            // Dropping the callback keeps later taps from reaching the previous caller.
            this.manekinTapCallback = null;

            this.isPlayerManekinLoaded = false;
            this.manekinSortingLayerName = DefaultManekinSortingLayerName;
            this.manekinSortingOrder = DefaultManekinSortingOrder;

            this.manekinBaseTrans.SetParent(this.transform);
            this.manekinBaseTrans.localPosition = Vector3.zero;
            this.manekinBaseTrans.localScale = Vector3.one;
            if (this.manekinController != null) {
                this.manekinController.isReturnable = true;
                this.manekinController.Return(false);
            }
            if (this.manekinSub != null) {
                this.manekinSub.isReturnable = true;
                this.manekinSub.Return(false);
                this.manekinSub = null;
            }
            isAvalable = true;
            Destroy(this.gameObject, 0.1f);
        }
        /// <summary>
        /// マネキンのモーションを中断する
        /// </summary>
        public void StopMotion() {
            if (this.playingMotionObj != null) {
                Destroy(this.playingMotionObj);
                this.playingMotionObj = null;
            }
            this.isPlayingMotion = false;
        }

        public void SetManekinTappedCallback(Action callback) {
            this.manekinTapCallback = callback;
        }

        /// <summary>
        /// Runs as a coroutine, so endCallback may run frames later, once the load has finished and
        /// the base sits under parent at manekinPosition.
        /// </summary>
        public void ShowManekin(Transform parent, Vector3 manekinPosition, Action endCallback = null) {
            StartCoroutine(InnerShowManekin(parent, manekinPosition, endCallback));
        }
        private IEnumerator InnerShowManekin(Transform parent, Vector3 manekinPosition, Action endCallback = null) {
            // player の再表示には明示的に Main の掃除（ReloadAvatar）をしないと時間がかかるということで
            // player は1枚限りの設計にしていたので、ここでのウェイトが必要

            if (this.isPlayerManekinLoaded) {
                yield return new WaitUntil(() => this.isPlayerCompressTextureLoaded);
            }
            // Only FinishLoadAvatar sets this flag, and setting isShowingManekin afterwards is
            // what enables the tap check.
            yield return new WaitUntil(() => this.isLoadManekinFinished);

            this.isShowingManekin = true;
            this.manekinBaseTrans.SetParent(parent);
            this.manekinBaseTrans.localPosition = manekinPosition;

            if (endCallback != null) {
                endCallback();
            }
        }

        public void HideManekin() {
            // Moves the base to world position (100, 100, 0) instead of deactivating it;
            // isShowingManekin stays true, so presses are still tested.
            this.manekinBaseTrans.position = new Vector3(100.0f, 100.0f);
        }

        /// <summary>
        /// 指定したレートでマネキンのサイズを拡大
        /// </summary>
        /// <param name="multiRate">Multi rate.</param>
        public void ScaleUpManekin(float multiRate = 2.0f) {
            var scale = this.manekinBaseTrans.localScale;
            // Only x and y are multiplied; the two-argument Vector3 sets z to 0. For example,
            // scale (1, 1, 1) with rate 2 becomes (2, 2, 0).
            this.manekinBaseTrans.localScale = new Vector3(scale.x * multiRate, scale.y * multiRate);
        }
        /// <summary>
        /// 指定したレートでマネキンのサイズを縮小
        /// </summary>
        /// <param name="divRate">Div rate.</param>
        public void ScaleDownManekin(float divRate = 2.0f) {
            var scale = this.manekinBaseTrans.localScale;
            // Divides x and y by the rate, the reverse of ScaleUpManekin for the same rate; z is
            // set to 0 here as well.
            this.manekinBaseTrans.localScale = new Vector3(scale.x / divRate, scale.y / divRate);
        }
        /// <summary>
        /// 左右を反転
        /// </summary>
        /// <param name="isLeft">If set to <c>true</c> is left.</param>
        public void FlipManekin(bool isLeft = true) {
            var scale = this.manekinBaseTrans.localScale;
            int dir = 1;
            // isLeft true forces x positive and false forces it negative. For example, x = -2 with
            // isLeft true becomes 2, while x = 2 stays as it is.
            if ((isLeft && scale.x < 0.0f) || (!isLeft && scale.x > 0.0f)) {
                dir = -1;
            }
            this.manekinBaseTrans.localScale = new Vector3(scale.x * dir, scale.y);
        }

        public void SetManekinNonReturnable() {
            // Requires a loaded controller; ReturnManekin sets the flag back to true.
            this.manekinController.isReturnable = false;
        }
    }
}
