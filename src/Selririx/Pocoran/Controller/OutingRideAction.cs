/*
 * Seats a player on rideObject during an outing action. The player's manekinPlacementNode is
 * re-parented under the ride, WarpManekin is called with the owner's world action point, and
 * manekinAnimationName is played. A Context records the node's old parent and scale and holds a
 * session GameObject that owns every subscription. Because GetOff destroys that session, it stops
 * the re-ride on show, the sync-action leave hook, the tap handling and the FixedUpdate sorting
 * lock together. GetOff then restores the node and, for the login user, moves the player to the
 * end point and finishes the owner unless Owner.Cancellation is set.
 */
using UnityEngine;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Models;
using UniRx;
using UniRx.Triggers;
using System;
using Selririx.Framework;
using Selririx.Pocoran.Manager;

namespace Selririx.Pocoran.Controller
{

    public class OutingRideAction : OutingActionComponent
    {

        [Tooltip("オリジナルのプレファブか、アタッチされるgameObject")]
        [SerializeField]
        protected GameObject rideObject;

        [Tooltip("初期化時に非表示にするかどうか")]
        [SerializeField]
        protected bool isDeactiveOnInitialize = false;

        [SerializeField]
        protected string manekinAnimationName;

        /// <summary>
        /// When set, leaving this other action also makes the rider get off.
        /// </summary>
        [SerializeField]
        protected NonTaskActionController syncNonTaskAction;

        private Context context;
        private OutingPlayerController player;

        protected class Context
        {
            public GameObject item;
            public GameObject session;
            /// <summary>
            /// The parent and scale are restored onto the placement node by GetOff.
            /// </summary>
            public Transform oldParent;
            public Vector3 oldScale;
            /// <summary>
            /// Copied from participationInfo.actionPoint when a ride starts; it supplies the warp
            /// target, the end point and the sorting offset.
            /// </summary>
            public ActionPoint actionPoint;
            public Renderer renderer;
        }

        public override void Initialize(NonTaskActionController owner)
        {
            base.Initialize(owner);

            // キャンセル不可
            Owner.IsCancellation = false;
            // These owner flags are overwritten on each Initialize, whatever they were set to.
            Owner.IsMoveNecessary = false;
            if (rideObject != null && isDeactiveOnInitialize)
            {
                rideObject.SetActive(false);
            }
        }

        public override void OnActionEnter(OutingPlayerController player, ParticipationInfo participationInfo, bool inPlay)
        {
            Debug.Log("[" + this.GetType().Name + "::OnActionEnter]");
            // すでに登場してる場合は、止めて再開する
            if (this.player != null)
            {
                // GetOff nulls context, so StartRide then starts a new session; for a login user
                // the player is also moved to the end point, and Owner.Finish may run first.
                GetOff();
            }
            StartRide(player, participationInfo);
        }

        public override void OnActionLeave(OutingPlayerController player, ParticipationInfo participationInfo)
        {
            Debug.Log("[" + this.GetType().Name + "::OnActionLeave]");
            GetOff();
        }

        protected virtual void StartRide(OutingPlayerController player, ParticipationInfo participationInfo)
        {
            // If a context already exists, its session and this.player are kept and the new
            // subscription joins that session.
            if (context == null)
            {
                context = new Context();
                context.session = new GameObject(this.GetType().Name + "_Session:" + player.UserId);
                context.actionPoint = new ActionPoint(participationInfo.actionPoint);
                this.player = player;
            }

            // Only show events re-ride; a hide event is ignored here.
            player.OnSwitchManekinAsObservable
                .Where(_ => this.player != null)
                .Subscribe(isShow =>
                {
                    if (isShow)
                        Ride(player);
                })
                .AddTo(context.session);

            Ride(player);
        }


        /// <summary>
        /// Setup runs once per context while item is null; later calls only refresh sorting, replay
        /// the animation and reactivate the ride.
        /// </summary>
        protected virtual void Ride(OutingPlayerController player)
        {
            if (context == null || player == null)
                return;

            if (context.item == null)
            {
                context.item = rideObject;

                // The ride's scale is set before the node's old scale is read, so both take the
                // node's current scale.
                context.item.transform.localScale = player.manekinPlacementNode.transform.localScale;
                context.oldParent = player.manekinPlacementNode.transform.parent;
                context.oldScale = player.manekinPlacementNode.transform.localScale;

                var worldPosition = Owner.GetWorldActionPoint(context.actionPoint);
                // SetParent here keeps world position, so the node moves under the ride, and
                // WarpManekin is then called with the action point's world position.
                player.manekinPlacementNode.transform.SetParent(context.item.transform);
                player.WarpManekin(worldPosition);

                if (syncNonTaskAction != null)
                {
                    syncNonTaskAction.OnActionLeaveAsObservable
                        .Subscribe(_ =>
                        {
                            GetOff();
                        })
                        .AddTo(context.session);
                }

                if(player.IsLoginUser)
                {
                    // The predicate always returns true, so every field tap by the login user ends
                    // the ride.
                    FieldMapController.Instance.OnTapFieldAsObservable(_ => true)
						.Subscribe(_ =>
                        {
                            GetOff();
                        })
                        .AddTo(context.session);
                }

                this.FixedUpdateAsObservable()
                    .Subscribe(_ =>
                    {
                        if (player.IsShow)
                        {
                            // Lower on screen gives a higher order. For example, y = -2.5 with an
                            // offset of 10 gives (int)250 + 10 = 260, and y = 1.234 gives -123
                            // plus the offset.
                            var layerOrder = (int)(-rideObject.transform.position.y * 100) + context.actionPoint.playerSortingOrderOffset;
                            player.LockSortingOrder(layerOrder);
                        }
                    })
                    .AddTo(context.session);

            }
            player.UpdateSortingLayer();
            player.SetSkeletonAnimation(manekinAnimationName, true);
            context.item.SetActive(true);
        }

        /// <summary>
        /// player is cleared before the context check, and the session is destroyed to stop every
        /// subscription before the node is restored.
        /// </summary>
        protected virtual void GetOff()
        {
            Debug.Log("GetOff !!!");
            var targetPlayer = player;
            player = null;
            if (context == null)
                return;

            if (context.session != null)
            {
                Destroy(context.session);
                context.session = null;
            }
            if (context.item != null)
            {
                // The ride object is the serialized object itself, so it is never destroyed; it is
                // hidden again only if it was hidden at initialization.
                if (isDeactiveOnInitialize)
                {
                    context.item.SetActive(false);
                }
                context.item = null;
            }

            if (targetPlayer != null)
            {
                // Passes 0 in place of the ride-based order that was locked on every FixedUpdate.
                targetPlayer.LockSortingOrder(0);
                targetPlayer.UpdateSortingLayer();
                // SetParent keeps world position here, so a non-login player stays where the ride
                // left them; only the login user is moved to the end point below.
                targetPlayer.manekinPlacementNode.transform.SetParent(context.oldParent);
                if (!targetPlayer.manekinPlacementNode.GetActive())
                {
                    targetPlayer.manekinPlacementNode.SetActive(true);
                }
                targetPlayer.manekinPlacementNode.transform.localScale = context.oldScale;

                if (targetPlayer.IsLoginUser)
                {
                    var endPos = Owner.GetWorldEndPoint(context.actionPoint);
                    targetPlayer.SetPositionSync(endPos);

                    // When the owner is cancelling, Finish is skipped and only the end position is
                    // synced.
                    if (!Owner.Cancellation)
                    {
                        context = null;
                        Owner.Finish(this);
                    }
                }
            }
            context = null;
        }
    }
}
