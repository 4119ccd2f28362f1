/*
 * Controls when a scene task object appears, over Photon. Only the master client decides where it
 * appears, which way it faces and when it disappears, and broadcasts that to all clients. A player
 * spawning while it is already appearing is sent the current placement directly. It extends
 * TaskAppearanceSwitcher, reusing its Appear overload, disappearance timer and direction field,
 * while finishing a task here only turns off tapping.
 */
using System;
using Selririx.Pocoran.Controllers.Quest;
using Selririx.Pocoran.Model;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
    /// <summary>
    /// シーン櫓のエフェクト系を開始＆終了する強キャラに付属するコントローラー.
    /// </summary>
    public class SceneTaskAppearanceSwitcher : TaskAppearanceSwitcher
    {
        /// <summary>
        /// PhotonView.
        /// </summary>
        [SerializeField]
        private PhotonView _photonView;
        
        /// <summary>
        /// PhotonView.
        /// </summary>
        public PhotonView photonView
        {
            get
            {
                // Falls back to PhotonView.Get on first access if none was assigned, then keeps
                // it.
                if (_photonView == null)
                {
                    _photonView = PhotonView.Get(this);
                }
                return _photonView;
            }
        }

        // ---- protected ---------------------------------------------------

        /// <summary>
        /// 初期化処理.
        /// </summary>
        private void Awake()
        {
            // The cast runs once in Awake, so taskObject must be set by then; task objects of
            // other types get no spawn handling.
            var sceneTaskObject = taskObject as SceneTaskObjectBaseController;
            if (sceneTaskObject != null)
            {
                sceneTaskObject.OnSpawnNotifiedAsObservable
                    .Where(p => IsDuringAppearance.Value)
                    .Subscribe(p =>
                    {
                        // The RPC goes only to the notified player, with the current position, y
                        // rotation in whole degrees and direction.
                        photonView.RPC("SpawnDuringAppearanceRpc", p, transform.position,
                            (int) transform.localRotation.eulerAngles.y, AppearanceDirection);
                    });
            }
        }

        /// <summary>
        /// クエスト完了時処理.
        /// </summary>
        protected override void OnFinishTask(FinishTaskStatus finishStatus)
        {
            // Finishing the task here only turns off tapping on the task object.
            taskObject.TapEnable = false;
        }

        /// <summary>
        /// 出現の開始.
        /// </summary>
        public override void Appear()
        {
            // Calls on other clients do nothing; the master works out the placement once so every
            // client gets the same values.
            if (PhotonNetwork.isMasterClient)
            {
                var position = transform.position;
                var rotation = (int)transform.localRotation.eulerAngles.y;
                // An optional IAppearancePositionCorrectSelectable on the same object may change
                // position, rotation and direction in place before they are sent.
                var correctSelect = GetComponent<IAppearancePositionCorrectSelectable>();
                if (correctSelect != null)
                {
                    correctSelect.CorrectSelect(ref position, ref rotation,
                        ref appearanceDirection);
                }
                // AllViaServer sends the call to the master too, so it appears through the same
                // RPC as everyone else.
                photonView.RPC("AppearRpc", PhotonTargets.AllViaServer, position,
                    rotation, appearanceDirection);
            }
        }

        /// <summary>
        /// 出現の終了.
        /// </summary>
        public override void Disappear()
        {
            if (PhotonNetwork.isMasterClient)
            {
                photonView.RPC("DisappearRpc", PhotonTargets.AllViaServer);
            }
        }

        /// <summary>
        /// 出現を開始する(RPC).
        /// </summary>
        [PunRPC]
        private void AppearRpc(Vector3 position, int rotation, Vector3 direction)
        {
            appearanceDirection = direction;
            
            // A task still in progress is first finished with FinishNotify(false, "accomplished")
            // before the new appearance starts.
            if (taskObject.IsProgress())
            {
                taskObject.FinishNotify(false, "accomplished");
            }
            
            // Rotation arrives as an int taken from the sender's y angle, so fractions are
            // dropped: 179.6 becomes 179.
            Appear(position, rotation, AppearingDuration);
        }
        
        /// <summary>
        /// 出現中の状態でスポーンした場合も出現時間を計算し直して出現させる(RPC).
        /// </summary>
        [PunRPC]
        private void SpawnDuringAppearanceRpc(Vector3 position, int rotation, Vector3 direction)
        {
            appearanceDirection = direction;
            Appear(position, rotation, AppearingDuration);

            // タスクの方向も変えるためにここで実行(フレーム終了時に実行)
            if (taskObject.IsProgress())
            {
                // TimerFrame(0, EndOfFrame) puts off the reconfiguration until this frame ends,
                // after Appear has set position and rotation; taskObject is checked again in case
                // it was destroyed meanwhile.
                Observable.TimerFrame(0, FrameCountType.EndOfFrame).Subscribe(_ =>
                {
                    if (taskObject != null) taskObject.ReConfigurePlayerPositionAndDirection();
                });
            }
        }
        
        /// <summary>
        /// 出現を終了する(RPC).
        /// </summary>
        [PunRPC]
        private void DisappearRpc()
        {
            // A pending disappearance timer is disposed before base.Disappear runs, so it does not
            // fire after this disappearance.
            if (disappearanceTimerDisposable != null)
            {
                disappearanceTimerDisposable.Dispose();
            }
            base.Disappear();
        }
    }
}
