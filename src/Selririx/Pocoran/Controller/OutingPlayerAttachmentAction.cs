/*
 * Attaches an item, either a clone of attachmentObject or the object itself, to a player's
 * manekinPlacementNode for the length of an outing action. It can optionally scale the player's
 * speed and detach after durationMillis. StartAttach creates a Context whose session GameObject
 * owns every subscription, so destroying it in Detach ends the manekin-switch listener, the
 * FixedUpdate sorting sync, the timeout and the tap-to-move handling together. Attach runs again
 * whenever the player's manekin is shown, and Hide deactivates the item when it is hidden. Detach
 * restores speed and, for the login user, calls Owner.Finish.
 */
using UnityEngine;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Models;
using UniRx;
using UniRx.Triggers;
using System;
using Selririx.Framework;
using Selririx.Pocoran.Manager;
using Disposal = System.IDisposable;

namespace Selririx.Pocoran.Controller
{

    public class OutingPlayerAttachmentAction : OutingActionComponent
    {

        [Tooltip("オリジナルのプレファブか、アタッチされるgameObject")]
        [SerializeField]
        protected GameObject attachmentObject;

        [Tooltip("アタッチする時に、Instantiateするかどうか")]
        [SerializeField]
        protected bool cloneAttachment = true;

        [Tooltip("初期化時に非表示にするかどうか")]
        [SerializeField]
        protected bool isDeactiveOnInitialize = false;

        [Tooltip("装備時に表示するメッセージ")]
        [SerializeField]
        protected string messageOnAttach = string.Empty;

        [Tooltip("終了時に表示するメッセージ")]
        [SerializeField]
        protected string messageOnDetach = string.Empty;

        /// <summary>
        /// Zero or negative disables the automatic timeout; the default 20000 detaches after 20
        /// seconds.
        /// </summary>
        [SerializeField]
        protected long durationMillis = 20000;

        /// <summary>
        /// Zero or negative leaves speed untouched; for example 0.5 halves player.speed while
        /// attached, and Detach restores the saved value.
        /// </summary>
        [SerializeField]
        protected float playerSpeedScale = -1;

        /// <summary>
        /// Null while no attachment is running; Attach, Hide and UpdateSortingLayer return early in
        /// that case.
        /// </summary>
        private Context context;
        /// <summary>
        /// The player currently wearing the item; Detach clears it first, and OnActionEnter checks
        /// it to decide whether a previous attachment must be torn down.
        /// </summary>
        private OutingPlayerController player;

        public override void Initialize(NonTaskActionController owner)
        {
            base.Initialize(owner);

            // キャンセル不可
            owner.IsCancellation = false;
            // These owner flags are overwritten on every Initialize, whatever the owner's own
            // inspector values are.
            owner.IsMoveNecessary = false;
            // Only a non-cloned object is hidden up front; a clone is made by Instantiate at
            // attach time, so the source prefab is left as it is.
            if (attachmentObject != null && !cloneAttachment && isDeactiveOnInitialize)
            {
                attachmentObject.SetActive(false);
            }
        }

        public override void OnActionEnter(OutingPlayerController player, ParticipationInfo participationInfo, bool inPlay)
        {
            Debug.Log("[" + this.GetType().Name + "::OnActionEnter]");
            // すでに変身している場合は、止めて再開する
            if (this.player != null)
            {
                // Detach nulls context, so StartAttach then builds a fresh session; for a login
                // user this also runs Owner.Finish before the restart.
                Detach();
            }
            StartAttach(player, participationInfo);
        }

        public override void OnActionLeave(OutingPlayerController player, ParticipationInfo participationInfo)
        {
            Detach();
        }

        protected virtual void StartAttach(OutingPlayerController player, ParticipationInfo participationInfo)
        {
            // When a context already exists, the earlier session and this.player are kept, and the
            // new subscription is added to that same session.
            if (context == null)
            {
                context = new Context();
                // The session GameObject serves as the lifetime owner for AddTo; its name combines
                // the type and UserId so sessions can be told apart in the hierarchy.
                context.session = new GameObject(this.GetType().Name + "_Session:" + player.UserId);
                this.player = player;
            }

            // The Where guard drops switch events once Detach has cleared this.player; true
            // re-attaches the item and false hides it.
            player.OnSwitchManekinAsObservable
                .Where(_ => this.player != null)
                .Subscribe(isShow =>
                {
                    if (isShow)
                        Attach(this.player);
                    else
                        Hide(this.player);
                })
                .AddTo(context.session);

            Attach(this.player);
        }

        /// <summary>
        /// Reads the player's current sorting order on each FixedUpdate; a missing or hidden player
        /// leaves the item's orders as they are.
        /// </summary>
        void UpdateSortingLayer(OutingPlayerController player)
        {
            if (player == null || !player.IsShow)
                return;

            int baseSortingOrder = player.GetSortingOrder();

            UpdateSortingLayer(baseSortingOrder);
        }

        protected virtual void UpdateSortingLayer(int baseSortingOrder)
        {
            if (context == null)
                return;
            if (context.renderers == null)
            {
                // includeInactive true also caches renderers on inactive children; the cache
                // belongs to the context, so Detach drops it with the context.
                context.renderers = context.item.GetComponentsInChildren<Renderer>(true);
                context.sortingOrders = new int[context.renderers.Length];
                for (int i = 0; i < context.renderers.Length; i++)
                {
                    context.sortingOrders[i] = context.renderers[i].sortingOrder;
                }
            }

            // curSortingOrder starts at -1, so the first call applies unless the base is itself
            // -1; an unchanged base skips the loop.
            if (context.curSortingOrder == baseSortingOrder)
                return;

            for (int i = 0; i < context.sortingOrders.Length; i++)
            {
                // The offset is added to the cached authored value rather than the current one, so
                // repeated calls never accumulate. For example, child orders 0 and 2 with base 150
                // become 150 and 152, and a base of 0 restores 0 and 2.
                int sortingOrder = context.sortingOrders[i] + baseSortingOrder;
                context.renderers[i].sortingOrder = sortingOrder;
            }
            context.curSortingOrder = baseSortingOrder;
        }

        /// <summary>
        /// The first call per context creates and places the item and sets up its session
        /// subscriptions; later calls, such as after the manekin is shown again, only refresh
        /// sorting and reactivate the item. Returns early when the player is null or not shown.
        /// </summary>
        protected virtual void Attach(OutingPlayerController player)
        {
            if (context == null || player == null || !player.IsShow)
                return;

            if (context.item == null)
            {
                if (0 < playerSpeedScale)
                {
                    context.oldPlayerSpeed = player.speed;
                    player.speed *= playerSpeedScale;
                }
                else
                {
                    // -1 marks that no speed was changed, and Detach reads it as nothing to
                    // restore.
                    context.oldPlayerSpeed = -1;
                }

                if (cloneAttachment)
                {
                    context.item = Instantiate(attachmentObject);
                }
                else
                {
                    context.item = attachmentObject;
                }
                // The item takes the placement node's scale, and SetParent with worldPositionStays
                // false keeps these local values, so the item sits at the node's origin.
                context.item.transform.localPosition = Vector3.zero;
                context.item.transform.localScale = player.manekinPlacementNode.transform.localScale;
                context.item.transform.SetParent(player.manekinPlacementNode.transform, false);

                // Keeps the item's renderers layered relative to the player while it is attached.
                this.FixedUpdateAsObservable()
                    .Subscribe(_ =>
                    {
                        UpdateSortingLayer(player);
                    })
                    .AddTo(context.session);

                if (0 < durationMillis)
                {
                    // Return plus Delay emits once after durationMillis; because the subscription
                    // is added to the session, an earlier Detach cancels the timeout.
                    Observable.Return(player)
                        .Delay(TimeSpan.FromMilliseconds(durationMillis))
                        .Subscribe(thePlayer =>
                        {
                            Debug.Log("timeout");
                            Detach();
                        })
                        .AddTo(context.session);
                }

                // Only the login user gets tap-to-move handling and the attach message; for other
                // players the item is only shown.
                if (player.IsLoginUser)
                {
                    FieldMapController.Instance.OnTapFieldAsObservable(_ => player != null)
                        .Subscribe(_ =>
                        {
                            FieldMapController.Instance.MoveToTapPosition();
                        })
                        .AddTo(context.session);

                    if (!string.IsNullOrEmpty(messageOnAttach))
                    {
                        AlertManager.Instance.ShowAlert(messageOnAttach);
                    }
                }
            }
            UpdateSortingLayer(player);
            // This also reactivates an item that Hide deactivated.
            if (!context.item.GetActive())
            {
                context.item.SetActive(true);
            }
        }

        /// <summary>
        /// Per-attachment state; one instance lives from StartAttach until Detach nulls it.
        /// </summary>
        protected class Context
        {
            public GameObject session;
            public GameObject item;
            public float oldPlayerSpeed;
            public Renderer[] renderers;
            public int[] sortingOrders;
            /// <summary>
            /// -1 marks that no offset has been applied yet.
            /// </summary>
            public int curSortingOrder = -1;
        }

        /// <summary>
        /// player is cleared before the context check, so even a call with no context stops the
        /// manekin-switch filter. Destroying the session disposes every subscription first, and
        /// then the item is destroyed or, for a non-cloned object, reset.
        /// </summary>
        protected virtual void Detach()
        {
            Debug.Log("Detach !!!");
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
                if (cloneAttachment)
                {
                    Destroy(context.item);
                }
                else
                {
                    // A shared object is hidden and unparented only if it was hidden at
                    // initialization; otherwise it stays under the player's node. In both cases
                    // UpdateSortingLayer(0) then sets its renderers back to their cached authored
                    // orders.
                    if (isDeactiveOnInitialize)
                    {
                        context.item.SetActive(false);
                        context.item.transform.SetParent(null);
                    }
                    UpdateSortingLayer(0);
                }
                context.item = null;
            }
            if (targetPlayer != null)
            {
                // Only a positive saved speed is restored, which matches the -1 stored when no
                // scaling was applied.
                if (0 < context.oldPlayerSpeed)
                    targetPlayer.speed = context.oldPlayerSpeed;

                if (targetPlayer.IsLoginUser && !string.IsNullOrEmpty(messageOnDetach))
                {
                    AlertManager.Instance.ShowAlert(messageOnDetach);
                }
                // Only the login user's detach completes the owner's action through Finish.
                if (targetPlayer.IsLoginUser)
                {
                    context = null;
                    Owner.Finish(this);
                }
            }
            context = null;
        }

        protected virtual void Hide(OutingPlayerController player)
        {
            if (context == null)
                return;

            if (context.item != null)
            {
                context.item.SetActive(false);
            }
        }
    }
}
