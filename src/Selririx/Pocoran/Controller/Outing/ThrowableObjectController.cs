/*
 * Runs a flick-to-throw minigame for the local participant. PlayAnimation starts GameStart, which
 * fixes the camera, poses the player and then either plays a skippable finger tutorial or goes
 * straight to FlickStart. FlickStart takes one flick and turns its angle, distance and duration
 * into a throw force on a fresh ThrowObject clone. After the wind-up delay it sets isThrowing, so
 * FixedUpdate drives UpdateThrow each physics step until the flight ends, success is judged by
 * distance to shootPoint and the result goes to FinishNotify. OnTaskEnd then restores the held
 * object after a failure and resets the flags and camera for the next round.
 */
using System;
using UnityEngine;
using UniRx;
using DG.Tweening;
using Selririx.Framework;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Models.Outing;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Controllers.Quest;
using Selririx.Pocoran.Triggers;

namespace Selririx.Pocoran.Controller.Outing {
    /// <summary>
    /// 奥部屋のタスクのひとつである投擲オブジェクトの制御を行うコントローラ.
    /// </summary>
    public class ThrowableObjectController : TaskObjectBaseController
    {
        #region inspector params
        [SerializeField] bool debugDisableTutorial;
        [SerializeField] bool debugForceFail;

        [SerializeField] FlickInput flickInput;
        [SerializeField] Renderer orgThrowObject;
        [SerializeField] ThrowObject throwObjectPrefab;
        [SerializeField] GameObject shootPoint;
        [SerializeField] GameObject successShootPoint;
        [SerializeField] Transform finger;

        [SerializeField] Vector3 cameraFixPosition = new Vector3(33.46f, -34.41f, 0);
        [SerializeField] Vector3 fingerFrom = new Vector3(0.207f, 0.141f, 0);
        [SerializeField] Vector3 fingerTo = new Vector3(1.36f, 2.58f, 0);
        [SerializeField] int fingerLoopCount = 4;
        [SerializeField] float fingerStartWait = 0.35f;
        [SerializeField] float fingerEndWait = 0.35f;
        [SerializeField] float fingerDuration = 0.7f;
        [SerializeField] Ease fingerEase = Ease.OutQuad;
        [SerializeField] Vector3 orgGameStartPos   = new Vector3(-0.143f, 0.525f, 0f);
        [SerializeField] Vector3 orgFlickMoveOffset = new Vector3(0, 0.4f, 0);
        [SerializeField] int errorDeg = 70;
        [SerializeField] float maxFlickDistanse = 300f;
        [SerializeField] float minFlickPower = 5f;
        [SerializeField] float maxFlickPower = 11f;
        [SerializeField] float flickLimitTime = 0.5f;
        [SerializeField] float throwingAnimeTime = 0.198f;
        [SerializeField] float successDistance = 0.7f;
        [SerializeField] float successApproachDuration = 0.1f;
        [SerializeField] int successSortingOrder = 3550;
        [SerializeField] string throwStartMessage = "上にポイっと指を動かそう";
        [SerializeField] string tutorialEndMessage = "★ヒアウィーゴー☆";
        [SerializeField] string overTimeMessage = "もっと速く指を動かそう";
        [SerializeField] string dirErrorMessage  = "右上を狙おう";
        [SerializeField] string throwStartAnime = "ThrowBall1";
        [SerializeField] string throwingAnime = "ThrowBall2";
        [SerializeField] string successAnime = "Glad";
        #endregion
        /// <summary>
        /// Starts true and is cleared on the first GameStart, so the finger tutorial plays at most
        /// once per controller instance.
        /// </summary>
        bool isTutorial = true;

        public override bool RequiredStart { get { return false; } }
        public override bool Cancellation { get { return false; } }
        public OutingPlayerController Player { get { return OutingPlayerManager.Instance.PlayerController; } }
        /// <summary>
        /// These debug switches only take effect when GlobalSettings.IsDevelopment is true;
        /// otherwise the inspector flags are ignored.
        /// </summary>
        public bool HasDebugForceFail { get { return GlobalSettings.IsDevelopment && debugForceFail; } }
        public bool HasDebugDisableTutorial { get { return GlobalSettings.IsDevelopment && debugDisableTutorial; } }
        /// <summary>
        /// These setters let ThrowableWorker overwrite the flick tuning at runtime. FlickStart
        /// reads the fields when a flick ends, so new values apply from the next flick.
        /// </summary>
        public float MaxFlickDistanse { get { return maxFlickDistanse; } set { maxFlickDistanse = value; } }
        public float MinFlickPower { get { return minFlickPower; } set { minFlickPower = value; } }
        public float MaxFlickPower { get { return maxFlickPower; } set { maxFlickPower = value; } }
        public float FlickLimitTime { get { return flickLimitTime; } set { flickLimitTime = value; } }

        #region private fields
        /// <summary>
        /// A clone of throwObjectPrefab is created for each flick. OnTaskEnd destroys it only after
        /// a failed throw.
        /// </summary>
        ThrowObject throwObject;

        /// <summary>
        /// Set by the first click during the tutorial. While it is true, each new PlayTutorial pass
        /// kills its sequence at once, so the remaining loops collapse without waiting.
        /// </summary>
        bool isSkipTutorial;
        Sequence tutorialFingerSq;
        bool isThrowing;
        bool isSuccess;
        #endregion
        void FixedUpdate() {
            // UpdateThrow reads Time.deltaTime, which Unity reports as the fixed step inside
            // FixedUpdate, so flight time advances per physics step.
            if (isThrowing) UpdateThrow();
        }
        protected override void PlayAnimation(OutingPlayerController player, ParticipationInfo participation, bool inplay) {
            // Only the local player's participation starts the minigame.
            if (participation.IsMine) GameStart();
        }
        #region ゲーム開始・投擲
        /// <summary>
        /// ゲームを開始する.
        /// </summary>
        void GameStart() {
            CameraMoveManager.Instance.FixPostion(true, cameraFixPosition, 0.5f);
            Player.SetAnimation(throwStartAnime);

            // The held object is moved to its start pose and put on the high effect layer, with
            // its order derived from its y position.
            orgThrowObject.transform.localPosition = orgGameStartPos;
            SetOrderInLayer(orgThrowObject.gameObject, "contents_high_effect");

            if (isTutorial && !HasDebugDisableTutorial) {
                isTutorial = false;
                var startMessager = OutingMessenger.Message(throwStartMessage);
                // Only the first click is taken. It hides the message and kills the running finger
                // sequence with completion, which fires its OnComplete; through isSkipTutorial the
                // remaining loops also end, so the completion callback below still runs.
                var skip = this.OnInputMouseClickAsObservable().FirstOrDefault().Subscribe(pos => {
                    isSkipTutorial = true;
                    if (startMessager != null) startMessager.Hide();
                    if (tutorialFingerSq != null) tutorialFingerSq.Kill(true);
                });

                finger.gameObject.SetActive(true);
                // On completion the skip subscription is disposed so later clicks do nothing, and
                // the skip state is cleared for any later tutorial. Only after that is flick input
                // opened.
                PlayTutorial(0, () => {
                    skip.Dispose();
                    isSkipTutorial = false;
                    tutorialFingerSq = null;
                    finger.gameObject.SetActive(false);
                    OutingMessenger.Alert(tutorialEndMessage);
                    FlickStart();
                });
            }
            else {
                OutingMessenger.Alert(throwStartMessage);
                FlickStart();
            }
        }
        #region チュートリアル
        /// <summary>
        /// チュートリアルを流す.
        /// </summary>
        /// <param name="fingerIdx">指の演出の繰り返し回数のインデックス.</param>
        /// <param name="onComplete">演出終了時に呼ばれる.</param>
        void PlayTutorial(int fingerIdx, Action onComplete) {
            // fingerIdx counts up from 0. With fingerLoopCount 4 the passes are 0, 1, 2 and 3, and
            // onComplete fires after the fourth.
            bool isLast = fingerIdx == fingerLoopCount-1;
            // Each pass restarts the finger at fingerFrom, so the motion repeats from the same
            // spot.
            finger.localPosition = fingerFrom;
            tutorialFingerSq = DOTween.Sequence()
                //.AppendInterval（指が画面に現れてから動き始めるまでの間）
                 .AppendInterval(fingerStartWait)
                 //.Append（指の動きを作る）
                 .Append(finger.DOLocalMove(fingerTo, fingerDuration).SetEase(fingerEase))
                //.AppendInterval（指が動き終わってから指を非表示にするまでの間）
                 .AppendInterval(fingerEndWait)
                 //.OnComplete演出終了の通知
                 .OnComplete(() => {
                    if (isLast) onComplete();
                    else PlayTutorial(++fingerIdx, onComplete);
                });
            // Killing with completion runs OnComplete right away. After a skip, every following
            // pass ends immediately and the chain reaches onComplete.
            if (isSkipTutorial) tutorialFingerSq.Kill(true);
        }
        #endregion チュートリアル
        /// <summary>
        /// 投擲入力を受付開始.
        /// </summary>
        void FlickStart() {
            flickInput.IsAvailable = true;
            // Only the first flick end is handled. Input is switched off inside the handler, so a
            // second throw cannot start from the same activation.
            flickInput.OnFlickEnd.FirstOrDefault().Subscribe(fi => {
                fi.IsAvailable = false;
                throwObject = Instantiate(throwObjectPrefab);
                throwObject.transform.SetParent(transform.parent);

                FlickValue fv = fi.FlickValue.Value;
                float deltaTime = fv.DeltaTime;
                int deg = fv.Deg;
                // A flick that is too slow (at or over flickLimitTime) or aimed outside 0 to 90
                // degrees is not rejected. It still throws, but at the fixed errorDeg angle after
                // an alert.
                if (deltaTime >= flickLimitTime) {
                    OutingMessenger.Alert(overTimeMessage);
                    deg = errorDeg;
                } else if (deg < 0 || deg > 90) {
                    OutingMessenger.Alert(dirErrorMessage);
                    deg = errorDeg;
                }

                float distanse = fv.Distanse;
                // Power grows linearly with flick length, capped at maxFlickDistanse. For example,
                // a 150 flick with max 300 gives 0.5, so power is 5 + (11 - 5) * 0.5 = 8, while a
                // 600 flick clamps to 11.
                float maxTimes = Mathf.Min(distanse / maxFlickDistanse, 1f);
                float power = minFlickPower + (maxFlickPower - minFlickPower) * maxTimes;
                float rad = deg * Mathf.Deg2Rad;
                // Sine feeds x and cosine feeds y, so 0 degrees is straight up and 90 is straight
                // right. At 70 degrees and power 8 the force is about (7.52, 2.74).
                float x = Mathf.Sin(rad) * power;
                float y = Mathf.Cos(rad) * power;
                throwObject.ThrowForce = new Vector2(x, y);
                throwObject.ThrowTime = 0f;
                // Flight time is computed once from the force and later bounds UpdateThrow.
                // ThrowTime is reset to 0 just before it.
                throwObject.FlightTime = RigidbodyIsometoric.FlightDuration(throwObject.ThrowForce);
                // The clone's motion is anchored at the held object's world position at release.
                throwObject.RigidbodyIsometoric.OriginalPos = orgThrowObject.transform.position;

                Player.SetAnimation(throwingAnime, false);
                // isThrowing is set only after throwingAnimeTime, so the clone starts moving when
                // the wind-up ends. The held object is hidden at the same moment.
                Observable.Timer(TimeSpan.FromSeconds(throwingAnimeTime)).Subscribe(t => {
                    isThrowing = true;
                    throwObject.RotateObject();
                    orgThrowObject.gameObject.SetActive(false);
                });

                var flickMove = orgThrowObject.transform.localPosition + orgFlickMoveOffset;
                // Meanwhile the held object slides by orgFlickMoveOffset over the same duration,
                // until the timer above hides it.
                orgThrowObject.transform.DOLocalMove(flickMove, throwingAnimeTime);
            });
        }
        /// <summary>
        /// 投擲中処理を行う更新処理.
        /// FixedUpdateから実行される.
        /// </summary>
        void UpdateThrow() {
            // The held object is inactive by now, but its transform still supplies one of the two
            // reference points for the landing test.
            Vector3 orgPos = orgThrowObject.transform.position;
            Vector3 tmpPos = shootPoint.transform.position;
            Vector3 thrPos = throwObject.transform.position;
            throwObject.ThrowTime += Time.deltaTime;
            bool exists = true;
            // Flight ends when ThrowTime passes FlightTime. In the second half of the flight it
            // also ends once the clone's y is at or below f.GetY at its x, where f is built from
            // the held object's and shootPoint's positions. The first half skips that test.
            if (throwObject.ThrowTime > throwObject.FlightTime) {
                exists = false;
            } else if (throwObject.ThrowTime > (throwObject.FlightTime / 2)) {
                LinearFactors f = new LinearFactors(orgPos, tmpPos);
                exists = thrPos.y > f.GetY(thrPos.x);
            }
            if (exists) {
                // While the clone is flying, the stored force is applied again every physics step.
                throwObject.RigidbodyIsometoric.AddForce(throwObject.ThrowForce);
            }
            else {
                isThrowing = false;
                throwObject.StopObject();

                // Vector2.Distance drops z, so success depends only on the x/y gap to shootPoint.
                // For example, a gap of 0.5 with successDistance 0.7 succeeds.
                float distance = Vector2.Distance(thrPos, tmpPos);
                isSuccess = distance <= successDistance;
                if (isSuccess) {
                    // The debug override flips the result after the success branch is chosen. The
                    // approach tween still plays, but FinishNotify gets false and OnTaskEnd treats
                    // the round as a failure.
                    if (HasDebugForceFail) isSuccess = false;
                    SetOrderInLayer(throwObject.gameObject, "contents_high", successSortingOrder);
                    // On success the clone is drawn at the fixed successSortingOrder and glides to
                    // successShootPoint before the result is reported.
                    throwObject.transform.DOMove(successShootPoint.transform.position, successApproachDuration).OnComplete(() => {
                        FinishNotify(isSuccess, "accomplished");
                    });
                }
                else {
                    FinishNotify(isSuccess, "accomplished");
                }
            }
        }
        #endregion
        /// <summary>
        /// タスク成功時に呼ばれる
        /// </summary>
        /// <param name="onComplete">終了時に呼ばれるメソッド</param>
        public override void OnTaskSuccess(System.Action onComplete)
        {
            //迷宮ステータスのクリア通知
            Selririx.Pocoran.Controllers.Quest.Labyrinth.Status = Selririx.Pocoran.Controllers.Quest.LabyrinthStatus.Clear;

            // The labyrinth status is set to Clear before the success animation starts. onComplete
            // is handed to SetAnimationKeySync rather than called here.
            Player.SetAnimationKeySync(successAnime, false, onComplete);   //成功のアニメーション開始.
        }
        /// <summary>
        /// タスク終了時に呼ばれる
        /// </summary>
        public override void OnTaskEnd()
        {
            base.OnTaskEnd();
            // After a failure the held object is put back at local zero on its default layer and
            // shown again, and the thrown clone is destroyed. After a success the clone is left
            // where it landed.
            if (!isSuccess) {
                orgThrowObject.transform.localPosition = Vector3.zero;
                SetOrderInLayer(orgThrowObject.gameObject, "contents_high");
                orgThrowObject.gameObject.SetActive(true);
                Destroy(throwObject.gameObject);
                throwObject = null;
            }
            Player.SetAnimationKeySync(ManekinAnimationController.Key.Stand.ToString(), false);

            // Flags are reset so the next round starts with no flight running and no prior result.
            isThrowing = false;
            isSuccess = false;

            // Releases the camera fix set in GameStart.
            CameraMoveManager.Instance.FixPostion(false, default(Vector3), 0.5f);
        }
        void SetOrderInLayer(GameObject go, string layer) {
            // The cast applies to y before the multiplication, so y 1.7 becomes 1 and the order
            // becomes -100. Higher objects get lower orders.
            int order = (int)go.transform.position.y * -100;
            SetOrderInLayer(go, layer, order);
        }
        void SetOrderInLayer(GameObject go, string layer, int order) {
            var rnd = go.GetComponentInChildren<Renderer>();
            // Objects without a child Renderer are left unchanged.
            if (rnd == null) return;
            rnd.sortingLayerName = layer;
            rnd.sortingOrder = order;
        }
    }
}
