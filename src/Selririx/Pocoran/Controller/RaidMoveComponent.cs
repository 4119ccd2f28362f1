/*
 * Moves a raid object along a path of points taken from its RaidBaseController. The Photon master
 * client chooses each next state and target index and broadcasts them to every client. Start wires
 * the reactive loop: entering Walk or Run runs a micro-coroutine that moves toward
 * Path[PathIndex], while entering Stop or Appear waits stopTime seconds. Either event sets
 * isSettingState, and only the master then calls SetMovementInfoSync, whose RPC applies position,
 * index, direction and state on all clients and clears the flag. The coroutine waits on that flag,
 * so no client moves on before the RPC arrives, and sorting order follows the y position.
 */
using System;
using System.Collections;
using System.Linq;
using Selririx.Framework;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Util;
using UniRx;
using UnityEngine;
using Random = System.Random;

namespace Selririx.Pocoran.Controller
{
    /// <summary>
    /// レイドの移動コンポーネント.
    /// </summary>
    public class RaidMoveComponent : CustomMonoBehaviour
    {
        /// <summary>
        /// 歩く速さ.
        /// </summary>
        [SerializeField]
        private float walkSpeed = 1;

        /// <summary>
        /// 走る速さ.
        /// </summary>
        [SerializeField]
        private float runSpeed = 4;

        /// <summary>
        /// 状態の重み.
        /// </summary>
        [SerializeField]
        private int[] stateWeight = new int[3] { 50, 40, 10 };

        /// <summary>
        /// 逆走する確率.
        /// </summary>
        [SerializeField]
        private double reverseProbability = 0.05;

        /// <summary>
        /// 停止する時間.
        /// </summary>
        [SerializeField]
        private float stopTime = 4;

        /// <summary>
        /// レンダラー.
        /// </summary>
        [SerializeField]
        private Renderer raidRenderer;

        /// <summary>
        /// PhotonView.
        /// </summary>
        [SerializeField]
        private PhotonView _photonView;

        /// <summary>
        /// 移動状態.
        /// </summary>
        private ReactiveProperty<RaidMovementState> state = new ReactiveProperty<RaidMovementState>(RaidMovementState.Appear);

        /// <summary>
        /// 次のパスインデックスの計算に使うフィールド.
        /// </summary>
        private bool isForward = true;

        /// <summary>
        /// 状態を設定中かのフラグ.
        /// </summary>
        private bool isSettingState = false;

        /// <summary>
        /// ランダムクラス.
        /// </summary>
        private Random random = new Random();

        /// <summary>
        /// photonView.
        /// </summary>
        public PhotonView photonView
        {
            get
            {
                // Falls back to PhotonView.Get the first time no view was assigned, then keeps the
                // result.
                if (_photonView == null)
                {
                    _photonView = PhotonView.Get(this);
                }
                return _photonView;
            }
        }

        /// <summary>
        /// レンダラーを取得するプロパティ.
        /// </summary>
        public Renderer RaidRenderer
        {
            get
            {
                // Looks up the first Renderer among the children only when none was assigned, then
                // keeps it.
                if (raidRenderer == null)
                {
                    raidRenderer = GetComponentInChildren<Renderer>();
                }
                return raidRenderer;
            }
        }

        /// <summary>
        /// 歩く速度.
        /// </summary>
        public float WalkSpeed
        {
            get { return walkSpeed; }
        }

        /// <summary>
        /// 走る速度.
        /// </summary>
        public float RunSpeed
        {
            get { return runSpeed; }
        }

        /// <summary>
        /// 移動のパスポイント.
        /// </summary>
        public Vector3[] Path { get; private set; }

        /// <summary>
        /// パスポイントのインデックス.
        /// </summary>
        public int PathIndex { get; protected set; }

        /// <summary>
        /// 移動状態を表すプロパティ.
        /// </summary>
        public IReadOnlyReactiveProperty<RaidMovementState> State
        {
            get { return state; }
        }

        // ---- protected ---------------------------------------------------

        /// <summary>
        /// 初期化処理.
        /// </summary>
        private void Start()
        {
            var raidBaseController = GetComponent<RaidBaseController>();

            Path = raidBaseController.Info.GetPath();
            // The object is snapped to the first path point, the same point PathIndex 0 refers to.
            transform.position = Path[0];
            this.UpdateSortingOrder();
           
            // Each subscriber gets a fresh MoveCoroutine run, which ends once the controller's
            // Status is anything other than "exists" or the object is destroyed.
            var moveAsObservable =
                Observable.FromMicroCoroutine<Unit>(
                        (observer, canncellationToken) => this.MoveCoroutine(observer, canncellationToken)
                    )
                    .TakeUntil(raidBaseController.Status.Where(x => x != "exists"))
                    .TakeUntilDestroy(gameObject);

            // SelectMany starts one movement run each time the state becomes Walk or Run.
            var moveObservable = State.Where(x => x == RaidMovementState.Walk || x == RaidMovementState.Run)
                                      .SelectMany(_ => moveAsObservable);

            // In Stop or Appear, an event fires every stopTime seconds until State next changes;
            // Skip(1) drops the current value the reactive property replays on subscribe, so the
            // interval is not cut off at once.
            var moveCompleteObservable = State.Where(x => x == RaidMovementState.Stop || x == RaidMovementState.Appear)
                                              .SelectMany(_ => Observable.Interval(TimeSpan.FromSeconds(stopTime)).TakeUntil(State.Skip(1)))
                                              .AsUnitObservable();
            // Every arrival or stop timeout sets isSettingState on every client, but only the
            // master picks the next movement; the others stay blocked until its RPC clears the
            // flag.
            Observable.Merge(moveCompleteObservable, moveObservable)
                      .Do(_ => isSettingState = true)
                      .Where(_ => PhotonNetwork.isMasterClient)
                      .Subscribe(_ => SetMovementInfoSync()).AddTo(this.gameObject);

            // When this client becomes the new master, clearing the flag releases a coroutine that
            // was waiting for an RPC from the old master.
            this.OnMasterClientSwitchedAsObservable()
                .Where(x => x.ID == PhotonNetwork.player.ID)
                .Subscribe(_ => isSettingState = false)
                .AddTo(this.gameObject);
        }

        /// <summary>
        /// 移動を開始する(コルーチン化).
        /// </summary>
        private IEnumerator MoveCoroutine(IObserver<Unit> observer, CancellationToken cancellationToken)
        {
            // Speed is fixed for this run; the outer loop condition is checked again only after a
            // point is reached, and the loop exits once State no longer equals the captured value.
            var nowState = State.Value;
            // 移動速度を設定.
            var speed = nowState == RaidMovementState.Run ? runSpeed : walkSpeed;
            
            while (!cancellationToken.IsCancellationRequested && nowState == State.Value)
            {
                var position = Path[PathIndex];
                // With no rotation the sprite faces toward a target on its left; a target on its
                // right, or at the same x, turns it 180° about y.
                transform.localRotation = transform.position.x > position.x ? 
                    Quaternion.Euler(0, 0, 0) : Quaternion.Euler(0, 180f, 0);
                
                while (!cancellationToken.IsCancellationRequested && transform.position != position)
                {
                    // MoveTowards never overshoots, so the exact equality in the loop condition is
                    // reached in the end; walkSpeed 1 at 60 fps covers about 0.017 units per
                    // frame.
                    transform.position = Vector3.MoveTowards(transform.position, position, Time.deltaTime * speed);
                    yield return null;

                    this.UpdateSortingOrder();
                }
                
                // Each point reached emits one value, which leads the master into the next
                // SetMovementInfoSync.
                observer.OnNext(Unit.Default);
                
                // 移動状態の設定完了を待つ.
                while (isSettingState)
                {
                    // Waits until SetMovementInfoRpc or a master switch clears the flag; the next
                    // pass then reads the updated PathIndex and State.
                    yield return null;
                }
            }

            // This ends only the current run; SelectMany keeps listening and starts a new run on a
            // later Walk or Run.
            observer.OnCompleted();
        }

        /// <summary>
        /// ソーティングオーダーを更新する.
        /// </summary>
        private void UpdateSortingOrder()
        {
            // Lower objects draw in front: y = 1.5 gives order -150, y = -2 gives 200, and
            // anything finer than 0.01 is cut off.
            RaidRenderer.sortingOrder = (int)(-transform.position.y * 100);
        }

        /// <summary>
        /// 移動情報を同期する.
        /// </summary>
        private void SetMovementInfoSync()
        {
            // The index picked from stateWeight is cast straight to RaidMovementState, so the
            // array order must follow the enum's values.
            var movementState = (RaidMovementState)stateWeight.GetRandomIndex();
            
            if (movementState == RaidMovementState.Walk || movementState == RaidMovementState.Run)
            {
                // With the default 0.05, about one move in twenty flips direction before the index
                // advances.
                if (reverseProbability > random.NextDouble()) isForward = !isForward;

                if (isForward)
                {
                    // The index wraps at both ends, so the path loops: on a 4-point path, forward
                    // from 3 goes to 0 and backward from 0 goes to 3.
                    if (PathIndex == Path.Length - 1)
                    {
                        PathIndex = 0;
                    }
                    else
                    {
                        PathIndex = PathIndex + 1;
                    }
                }
                else
                {
                    if (PathIndex == 0)
                    {
                        PathIndex = Path.Length - 1;
                    }
                    else
                    {
                        PathIndex = PathIndex - 1;
                    }
                }
            }
            
            // The current position is sent along so other clients can correct drift; AllViaServer
            // also delivers the call back to the master, which sets its own state and flag through
            // it.
            photonView.RPC("SetMovementInfoRpc", PhotonTargets.AllViaServer, transform.position, PathIndex, isForward, movementState);
        }

        /// <summary>
        /// 移動情報を同期する(RPC).
        /// </summary>
        [PunRPC]
        private void SetMovementInfoRpc(Vector3 position, int pathIndex, bool isForward, int state)
        {
            // 補正は少しでも位置がずれていた場合行う.
            if (!transform.position.AboutEqual(position, 2))
            {
                transform.position = position;
            }

            this.isForward = isForward;
            PathIndex = pathIndex;
            // Setting the value fires the State streams from Start, so a new Walk or Run starts
            // movement and a new Stop or Appear restarts the timer; an unchanged value is not
            // re-emitted, and the running coroutine or interval just carries on.
            this.state.Value = (RaidMovementState)state;
            isSettingState = false;
        }
    }
}
