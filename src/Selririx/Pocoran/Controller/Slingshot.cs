/*
 * Runs a drag-and-release slingshot minigame for the local player and replays each shot on every
 * client. PlayAnimation starts the round for the owning player. GameStart then subscribes to the
 * begin, drag and end-drag events of an event trigger added in Start. Dragging spawns a bullet,
 * previews its arc with a line renderer and highlights the target chosen from the arc's apex.
 * Releasing either resets the round when the pull is too short or broadcasts the launch force by
 * RPC; MoveSlingshotBullet then pushes the bullet each fixed step until it lands, and
 * OnSlingshotComplete grades the landing distance for the owner and reports it through
 * FinishNotify. The drag subscriptions, the dragged bullet, the current target and the looping
 * intro tweens are shared state that each phase sets up and the next one tears down.
 */
using System.Collections.Generic;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using Selririx.Framework;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Managers.Outing;
using UniRx;
using UniLinq;
using System;
using Selririx.Pocoran.Utils;
using DG.Tweening;

namespace Selririx.Pocoran.Controller
{
    /// <summary>
    /// Slingshot.
    /// 
    /// </summary>
	public class Slingshot : Selririx.Pocoran.Controllers.Quest.SceneTaskObjectBaseController
    {
        /// <summary>
        /// Launch anchor: the pull is measured from its position, the arc starts there, and each
        /// flown bullet takes it as its original position.
        /// </summary>
        [SerializeField]
        private GameObject origin;

        [SerializeField]
        private GameObject replaceMent;

        [SerializeField]
        private SlingshotBullet bulletPrefab;

        /// <summary>
        /// Scene path searched with GameObject.Find to collect both the targets and the
        /// move-trigger component; both lookups expect it to resolve.
        /// </summary>
        [SerializeField]
        private string targetRootPath = "SceneRoot/DisplayField";

        [SerializeField]
        private PathLineDrawSetting lineSetting;

        [SerializeField]
        private string entryAnimation = "MagicWand_Guruguru";

        [SerializeField]
        private string finishAnimation = "MagicWand_Shot";

        [SerializeField]
        private bool isEnableTrail;

        /// <summary>
        /// Prepended to the matched criterion's parameter when the result is reported. For example,
        /// a prefix of "a_" and a parameter of "hit" give "a_hit".
        /// </summary>
        [SerializeField]
        private string apiParameterPrefix;

        [SerializeField]
        private OutingPointer pointerPrefab;

        /// <summary>
        /// Offset from this object where the hint pointer is placed; pointerMoveOffset is the local
        /// position its sprite loops toward.
        /// </summary>
        [SerializeField]
        private Vector3 pointerInitOffset = new Vector3(1, -0.3f, 1f);

        [SerializeField]
        private Vector3 pointerMoveOffset = new Vector3(1, -0.5f, 1f);

        /// <summary>
        /// Receives this object's drag events. It is created in Start, so GameStart depends on
        /// Start having run first.
        /// </summary>
        ObservableEventTrigger _trigger;

        [SerializeField]
        private bool isAutoFocus = true;

        /// <summary>
        /// World point the camera moves to over one second, with zoom 12, when isAutoFocus is on.
        /// </summary>
        [SerializeField]
        private Vector3 cameraFocusPoint = new Vector3(77, -50.3f, 0);

        /// <summary>
        /// Bullet under the local player's finger. A non-null value also marks this client as the
        /// shooter when the launch RPC arrives.
        /// </summary>
        SlingshotBullet _dragged;
        List<SlingshotTarget> _targetList;
        /// <summary>
        /// Target currently highlighted while dragging, and the one graded when the shot completes.
        /// </summary>
        SlingshotTarget _currentTarget;
        /// <summary>
        /// Arc preview, attached to the dragged bullet and configured from lineSetting.
        /// </summary>
        LineRenderer _lineRenderer;
        /// <summary>
        /// Reused buffer for the sampled arc points, so a drag frame does not allocate a new list.
        /// </summary>
        readonly List<Vector2> _pathList = new List<Vector2>();
        /// <summary>
        /// Subscriptions made by GameStart. They are disposed on release or reset so that a new
        /// round does not stack handlers.
        /// </summary>
        readonly List<IDisposable> _disposableList = new List<IDisposable>();

        /// <summary>
        /// Pulls shorter than this reset the round instead of firing; zero or below turns the reset
        /// off (see CanRest).
        /// </summary>
        [SerializeField]
        private float resetMagnitude = 0.7f;
        OutingPointer _pointer;
        /// <summary>
        /// Looping intro tweens, killed together in StopGameStartEffect.
        /// </summary>
        List<DG.Tweening.Tweener> _effectTweenerList = new List<DG.Tweening.Tweener>();
        TakePlayerSomePointComponent _takePlayerSomePointComponent;

        public override bool RequiredStart
        {
            get
            {
                return false;
            }
        }

        public override bool Cancellation
        {
            get
            {
                return false;
            }
        }

        public override bool IsMoveNecessary { get { return true; } }

        /// <summary>
        /// Targets under targetRootPath, looked up once on first access and cached for the life of
        /// this component.
        /// </summary>
        public List<SlingshotTarget> TargetList
        {
            get
            {
                if (_targetList == null)
                {
                    var go = GameObject.Find(targetRootPath);
                    _targetList = go.GetComponentsInChildren<SlingshotTarget>().ToList();
                }
                return _targetList;
            }
        }

        /// <summary>
        /// 任意のポイントにPlayer誘導するコンロポーネント.
        /// </summary>
        /// <value>The take player some point component.</value>
        public TakePlayerSomePointComponent TakePlayerSomePointComponent
        {
            get
            {
                if (_takePlayerSomePointComponent == null)
                {
                    // Found under the same root as the targets and cached after the first non-null
                    // lookup; a miss is searched again on the next access.
                    var go = GameObject.Find(targetRootPath);
                    _takePlayerSomePointComponent = go.GetComponentInChildren<TakePlayerSomePointComponent>();
                }
                return _takePlayerSomePointComponent;
            }
        }

        /// <summary>
        /// Start this instance.
        /// </summary>
        void Start()
        {
            // Added at runtime only if not already present, so that this object's own drag events
            // feed GameStart's subscriptions.
            if (_trigger == null)
            {
                _trigger = gameObject.AddComponent<ObservableEventTrigger>();
            }

            if (TakePlayerSomePointComponent != null)
            {
                TakePlayerSomePointComponent.Initialize();
            }
        }
        /// <summary>
        /// Plaies the animation.
        /// </summary>
        /// <param name="player">Player.</param>
        /// <param name="participationInfo">Participation info.</param>
        /// <param name="inplay">If set to <c>true</c> inplay.</param>

        protected override void PlayAnimation(OutingPlayerController player, ParticipationInfo participationInfo, bool inplay)
        {
            // Only the owning client starts the interactive round. Other clients just play the
            // looping entry animation and see the shot later through the RPC.
            if (participationInfo.IsMine)
            {
                player.SkeletonAnimation.SetAnimation(entryAnimation, true, null);
                PlayGameStartEffect();
                GameStart();
            }
            else
            {
                player.SkeletonAnimation.SetAnimation(entryAnimation, true, null);
            }
        }


        /// <summary>
        /// Games the start.
        /// </summary>
        public void GameStart()
        {
            if (isAutoFocus)
            {
                SingletonMonoBehaviour<CameraMoveManager>.Instance.Move(cameraFocusPoint, 1f);
                SingletonMonoBehaviour<CameraMoveManager>.Instance.Zoom(12f);
            }

            // Clears buffers left from a previous round; Reset relies on this after disposing its
            // subscriptions.
            _pathList.Clear();
            _disposableList.Clear();

            // Drag start: locks camera panning, stops the intro effects and spawns a fresh bullet
            // that carries the arc preview.
            var d1 = _trigger.OnBeginDragAsObservable().Subscribe(_ =>
            {
                SingletonMonoBehaviour<CameraMoveManager>.Instance.stopDrag = true;
                StopGameStartEffect();

                _dragged = CreateDragged();
                CreatePathLineDrawer(_dragged.gameObject);
            });
            _disposableList.Add(d1);

            // Drag updates are only taken while a bullet exists and the pointer is below the
            // origin, so pulling upward is ignored. With the origin at y 0, a pointer at y -1
            // passes and one at y 0.5 is dropped.
            var d2 = _trigger.OnDragAsObservable()
                .Where(_ => _dragged != null)
                .Where(pointEventData =>
                {
                    var castPoint = Camera.main.ScreenToWorldPoint(pointEventData.position);
                    var posY = origin.transform.position.y;
                    return posY - castPoint.y > 0;
                }).Subscribe(pointEventData =>
                {
                    Vector2 castPoint = Camera.main.ScreenToWorldPoint(pointEventData.position);

                    //オブジェクトをマウスの位置に移動させる
                    _dragged.transform.position = castPoint;
                    //ドラッグしている地点から原点の移動量を算出
                    var vector2 = (Vector2)origin.transform.position - castPoint;
                    // The pull vector points from the finger back to the origin and is scaled by
                    // the bullet's attribute. The release uses the same scaling for the real
                    // force, so the preview and the chosen target match the actual shot.
                    var distanceAdjustValue = _dragged.BulletAttribute.distanceAdjustValue;
                    var topPos = RigidbodyIsometoric.TopPosition(origin.transform.position, vector2 * distanceAdjustValue);
                    var currentTarget = SelectTarget(_dragged, topPos);
                    // The highlight changes only when the chosen target differs. Every target's
                    // effect is stopped before the new one starts, so at most one pulses.
                    if (_currentTarget == null || _currentTarget != currentTarget)
                    {
                        _currentTarget = currentTarget;
                        for (var i = 0; i < TargetList.Count; i++)
                        {
                            TargetList[i].StopSelectedEffect();
                        }
                        _currentTarget.PlaySelectedEffect();
                    }
                    DrawPath(origin.transform.position, vector2 * distanceAdjustValue);
                });
            _disposableList.Add(d2);

            // Release: measures the pull from the bullet's last position to the origin, then
            // either launches or resets.
            var d3 = _trigger.OnEndDragAsObservable().Subscribe(_ =>
            {
                Vector2 originalPos = origin.transform.position;
                Vector2 moveVectol2 = originalPos - (Vector2)_dragged.transform.position;

                // A long enough pull fires: camera drag is unlocked, the finish animation is
                // synced, and the drag subscriptions are disposed so no further input reaches this
                // round.
                if (!CanRest(moveVectol2.magnitude))
                {
                    SingletonMonoBehaviour<CameraMoveManager>.Instance.stopDrag = false;
                    SingletonMonoBehaviour<OutingPlayerManager>.Instance.PlayerController.SetAnimationKeySync(finishAnimation, false, null, false);
                    
                    for (var i = 0; i < _disposableList.Count; i++)
                    {
                        _disposableList[i].Dispose();
                    }
                    _disposableList.Clear();

                    if (isEnableTrail)
                    {
                        _dragged.EnableTrail();
                    }

                    var distanceAdjustValue = _dragged.BulletAttribute.distanceAdjustValue;
                    var force = moveVectol2 * distanceAdjustValue;

                    // Sent through the server to all clients, the sender included, so every client
                    // runs MoveSlingshotBullet with the same force.
                    photonView.RPC("MoveSlingshotBullet", PhotonTargets.AllViaServer, force);
                }
                else
                {
                    Reset();
                }
            });
            _disposableList.Add(d3);
        }


        /// <summary>
        /// Plaies the game start effect.
        /// </summary>
        void PlayGameStartEffect()
        {
            var tw = replaceMent.transform.DOScale(new Vector3(0.9f, 0.9f, 1), 1).SetLoops(-1, DG.Tweening.LoopType.Yoyo);
            _effectTweenerList.Add(tw);
            var up = gameObject.transform.position.y + 0.25f;

            var movement = replaceMent.transform.DOMoveY(up, 0.8f).SetLoops(-1, DG.Tweening.LoopType.Yoyo);
            _effectTweenerList.Add(movement);

            // The pointer is optional. When present, its sprite loops from its start to
            // pointerMoveOffset, restarting each second.
            if (pointerPrefab != null)
            {
                _pointer = Instantiate(pointerPrefab);
                _pointer.Initialize(gameObject.transform.position + pointerInitOffset);

                var ptw = _pointer.PointerSprite.transform.DOLocalMove(pointerMoveOffset, 1).SetLoops(-1, DG.Tweening.LoopType.Restart);
                _effectTweenerList.Add(ptw);
            }
        }

        void Reset()
        {
            AlertManager.Instance.ShowAlert("リセット", false);

            if (replaceMent != null)
            {
                replaceMent.SetActive(true);
            }
            Destroy(_dragged.gameObject);
            for (var i = 0; i < _disposableList.Count; i++)
            {
                _disposableList[i].Dispose();
            }

            PlayGameStartEffect();
            GameStart();
        }

        /// <summary>
        /// Determines whether this instance can rest the specified magnitude.
        /// 
        /// </summary>
        /// <returns><c>true</c> if this instance can rest the specified magnitude; otherwise, <c>false</c>.</returns>
        /// <param name="magnitude">Magnitude.</param>
        bool CanRest(float magnitude)
        {
            // Zero or negative turns resetting off; otherwise a pull below the threshold resets.
            // With 0.7, a pull of 0.5 resets and one of 1.0 fires.
            if (resetMagnitude <= 0)
            {
                return false;
            }
            return magnitude < resetMagnitude;
        }

        void StopGameStartEffect()
        {
            if (replaceMent != null)
            {
                for (var i = 0; i < _effectTweenerList.Count; i++)
                {
                    _effectTweenerList[i].Kill();
                }
                _effectTweenerList.Clear();

                replaceMent.transform.localScale = Vector3.one;
                replaceMent.transform.localPosition = Vector3.zero;
                replaceMent.SetActive(false);
            }
            if (_pointer != null)
            {
                Destroy(_pointer.gameObject);
            }
        }
        /// <summary>
        /// Creates the dragged.
        /// </summary>
        /// <returns>The dragged.</returns>
        SlingshotBullet CreateDragged()
        {
            // Each bullet is parented beside the slingshot, given a random attribute by
            // Initialize, and drawn on the effect layer at base order 0 while dragged.
            var bullet = Instantiate(bulletPrefab);
            bullet.transform.SetParent(transform.parent);
            bullet.Initialize();
            bullet.SetOrder(0, "contents_high_effect");
            return bullet;
        }

        /// <summary>
        /// Creates the path line drawer.
        /// </summary>
        /// <param name="target">Target.</param>
        void CreatePathLineDrawer(GameObject target)
        {
            // Built only while no renderer exists. Unity's null check also reports true once the
            // bullet holding the renderer is destroyed, so a later drag builds a new one. Without
            // lineSetting, no renderer is added.
            if (_lineRenderer != null || lineSetting == null)
            {
                return;
            }

            _lineRenderer = target.AddComponent<LineRenderer>();
            _lineRenderer.sortingLayerName = lineSetting.sortingLayerName;
            _lineRenderer.SetColors(lineSetting.c1, lineSetting.c2);
            _lineRenderer.SetWidth(lineSetting.lineWidthStart, lineSetting.lineWidthEnd);
            _lineRenderer.SetVertexCount(lineSetting.vertexCount);
            _lineRenderer.material = lineSetting.lineRendererMaterial;
        }

        /// <summary>
        /// Slingshots the bullet fly.
        /// 
        /// </summary>
        /// <param name="force">Force.</param>
        [PunRPC]
        void MoveSlingshotBullet(Vector2 force)
        {
            // The shooter reuses its dragged bullet and is the only client that grades the result;
            // other clients spawn their own bullet to replay the shot.
            var isMine = false;
            SlingshotBullet dragged = null;
            if (_dragged != null)
            {
                dragged = _dragged;
                isMine = true;
            }
            else {
                dragged = CreateDragged();
            }

            Vector2 originalPos = origin.transform.position;
            dragged.RigidbodyIsometoric.OriginalPos = originalPos;

            var elapsedTime = 0f;
            // Flight time and apex come from the force alone, so every client computes the same
            // timing and picks a target the same way.
            var flightTime = RigidbodyIsometoric.FlightDuration(force);

            var topPos = RigidbodyIsometoric.TopPosition(originalPos, force);
            var target = SelectTarget(dragged, topPos);

            var isFinish = false;
            var linearEquation = new Util.LinearEquationFactors(originalPos, target.Pivot.transform.position);
            IDisposable disposable = null;
            // Each fixed step adds the force while flying. From half the flight time on, the shot
            // lands once the bullet reaches or falls below the straight line from the origin to
            // the target; otherwise it ends when the flight time passes. Inside FixedUpdate,
            // Time.deltaTime returns the fixed step, and AddTo ends the subscription when the
            // bullet is destroyed.
            disposable = this.FixedUpdateAsObservable().Subscribe(_ =>
            {
                elapsedTime += Time.deltaTime;
                var isTargetMove = elapsedTime > flightTime / 2 ? IsStop(originalPos, target.transform.position, dragged.transform.position) : false;
                var isFlyOver = elapsedTime > flightTime ? true : false;
                var isFlying = isTargetMove == false && isFlyOver == false;
                if (isFlying)
                {
                    dragged.RigidbodyIsometoric.AddForce(force);
                }
                else if (isFinish == false)
                {
                    // The flag ensures completion runs once per shot.
                    isFinish = true;
                    disposable.Dispose();
                    OnSlingshotComplete(dragged, isMine);
                }
            }).AddTo(dragged.gameObject);
        }


        /// <summary>
        /// 軌道を視覚的に表示
        /// </summary>
        void DrawPath(Vector2 origin, Vector2 force)
        {
            // Samples the arc into the shared buffer, passing 20 to GetPath, then drops points
            // beyond the renderer's vertex count so every remaining index fits the line.
            RigidbodyIsometoric.GetPath(_pathList, origin, force, 20);
            var lack_cnt = _pathList.Count - lineSetting.vertexCount;
            _pathList.RemoveRange(lineSetting.vertexCount, lack_cnt);

            for (var i = 0; i < _pathList.Count; i++)
            {
                var vec = _pathList[i];
                _lineRenderer.SetPosition(i, vec);
            }
        }

        /// <summary>
        /// Offs the dragged.
        /// </summary>
        /// <param name="dragged">Slingshot bullet.</param>
        void OnSlingshotComplete(SlingshotBullet dragged, bool isMine)
        {
            // A client that never dragged has no highlighted target, so it uses the first target;
            // the shooter stops its highlight instead.
            if (_currentTarget != null)
            {
                _currentTarget.StopSelectedEffect();
            }
            else
            {
                _currentTarget = TargetList[0];
            }

            if (isMine)
            {
                // Grades by straight distance from the target to where the bullet ended. Criteria
                // are tried in ascending rank, and the first whose threshold exceeds that distance
                // wins. With thresholds 0.5 (rank 1) and 2 (rank 2), a distance of 1.2 picks rank
                // 2, while a distance of 3 matches none and reports "accomplished".
                var distance = Vector2.Distance(_currentTarget.transform.position, dragged.transform.position);
                var list = _currentTarget.SlingshotCriteriaList.OrderBy(x => x.rank);
                SlingshotCriteria criteria = null;
                foreach (var e in list)
                {
                    if (!e.IsSatisfy(distance))
                    {
                        continue;
                    }
                    criteria = e;
                    break;
                }
                if (criteria != null)
                {
                    var apiParameter = apiParameterPrefix + criteria.apiParameter;
                    FinishNotify(true, apiParameter);
                }
                else
                {
                    FinishNotify(true, "accomplished");
                }
            }

            // Sorting order falls as y rises; y 2.35 gives -235, so bullets lower on screen draw
            // in front. The bullet is removed 1.5 seconds later.
            int renderOrder = (int)(dragged.transform.position.y * -100f);
            dragged.SetOrder(renderOrder, "contents_high");
            if (replaceMent != null) replaceMent.SetActive(true);
            Destroy(dragged.gameObject, 1.5f);
        }

        /// <summary>
        /// 的の選択
        /// </summary>
        SlingshotTarget SelectTarget(SlingshotBullet dragged, Vector2 topPos)
        {
            // Returns null when there is no bullet or the target list is empty.
            if (dragged == null || TargetList.IsNullOrEmpty())
            {
                return null;
            }
            // Linear scan over the targets, each reduced to its center point between the origin
            // and its pivot. The current pick's gap is |center x − |apex x||, and the candidate's
            // is ||center x| − |apex x||. The candidate replaces the pick when its gap is not
            // larger, so ties go to the later target.
            var selected = TargetList[0];
            for (var i = 0; i < TargetList.Count; i++)
            {
                var chkPos = selected.GetCenterPoint(origin.transform.position);//選択しているターゲットとの距離
                var distance = Mathf.Abs(chkPos.x - Mathf.Abs(topPos.x));
                var cPos = TargetList[i].GetCenterPoint(origin.transform.position);
                var cdis = Mathf.Abs(cPos.x) - Mathf.Abs(topPos.x);

                //短い方を選択する
                if (Mathf.Abs(cdis) <= Mathf.Abs(distance))
                {
                    selected = TargetList[i];
                }
            }

            return selected;
        }

        /// <summary>
        /// Determines whether this instance is stop the specified originalPos targetPos.
        /// </summary>
        /// <returns><c>true</c> if this instance is stop the specified originalPos targetPos; otherwise, <c>false</c>.</returns>
        /// <param name="originalPos">Original position.</param>
        /// <param name="targetPos">Target position.</param>
        bool IsStop(Vector2 originalPos, Vector2 targetPos, Vector2 dragged)
        {
            // Landing test: true once the bullet's y is at or below the origin-to-target line at
            // the bullet's x.
            var linearFactors = new LinearFactors(originalPos, targetPos);
            var estimateY = linearFactors.GetY(dragged.x);
            return dragged.y <= estimateY;
        }
    }

    /// <summary>
    /// Inspector settings for the arc preview. vertexCount is both the renderer's point count and
    /// the cap DrawPath trims the samples to.
    /// </summary>
    [Serializable]
    public class PathLineDrawSetting
    {
        public Material lineRendererMaterial;
        public string sortingLayerName;
        public Color c1;
        public Color c2;
        public float lineWidthStart;
        public float lineWidthEnd;
        public int vertexCount;
    }

    /// <summary>
    /// 一次方程式の算出結果を保持するstructです.
    /// </summary>
    public struct LinearFactors
    {
        /// <summary>
        /// 傾き.
        /// </summary>
        public float slope;

        /// <summary>
        /// 切片.
        /// </summary>
        public float intercept;

        /// <summary>
        /// Initializes a new instance of the <see cref="LinearFactors"/> struct.
        /// </summary>
        /// <param name="start">開始ポイント.</param>
        /// <param name="end">終了ポイント.</param>
        public LinearFactors(Vector3 start, Vector3 end)
        {
            // Line through two points using only x and y. For example, (1,1) and (3,5) give slope
            // 2 and intercept (3·1 − 1·5)/2 = −1, so y = 2x − 1. Equal x values divide by zero,
            // which in float math yields infinity or NaN, not an exception.
            slope = (end.y - start.y) / (end.x - start.x);
            intercept = (end.x * start.y - start.x * end.y) / (end.x - start.x);
        }

        /// <summary>
        /// Get the specified x.
        /// </summary>
        /// <param name="x">x.</param>
        public float GetY(float x)
        {
            return slope * x + intercept;
        }

        /// <summary>
        /// Gets the x.
        /// </summary>
        /// <returns>The x.</returns>
        /// <param name="y">値</param>
        public float GetX(float y)
        {
            // Inverse of GetY; a horizontal line (slope 0) divides by zero in the same way.
            return (y - intercept) / slope;
        }
    }
}
