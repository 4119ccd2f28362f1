/*
 * Hosts the stamp screen. Create instantiates the prefab and places the view one view height below
 * its parent's origin. Open stores the target user, the friend flag, an optional profile popup and
 * a close callback, hands this view to each child panel's Init, and wires the mode, send and close
 * buttons. Sends go through StampSendDao and deletes through StampDeleteDao; a successful round
 * trip refreshes the book scroll, and a failed send is shown in the window panel. Close runs the
 * close animation, then disposes resources, invokes onClose and destroys the view's parent object.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Model;
using UniRx;
using ObjectExtensions = Selririx.Framework.ObjectExtensions;

namespace Selririx.Pocoran.Controllers {

    public class StampView : Selririx.Framework.UIMonoBehaviour {
        [SerializeField] private Canvas canvas;
        [SerializeField] private StampAnime anime;
        [SerializeField] private RectTransform header;
        [SerializeField] private RectTransform footer;
        [SerializeField] private StampScroll stampScroll;
        [SerializeField] private StampBookScroll bookScroll;
        [SerializeField] private StampProfile profile;
        [SerializeField] private StampMessage message;
        [SerializeField] private StampWindow window;
        [SerializeField] private StampLoading loading;
        [SerializeField] private UICommonButton modeButton;
        [SerializeField] private UICommonButton sendButton;
        [SerializeField] private UICommonButton closeButton;

        private StampViewType type;
        private long userId;
        private bool isFriend;
        private OtherPlayerProfilePopup masterProfile;
        private Action onClose;
        /// <summary>
        /// Starts as Hide, and for room types it stays Hide because SetMode returns before
        /// assigning it.
        /// </summary>
        private StampMode mode = StampMode.Hide;

        public Canvas Canvas { get { return canvas; } }
        public static StampView Create()
        {
            // The view is found among the loaded prefab's children rather than on a known object,
            // and Close later destroys the view's parent GameObject.
            var stamp = StampResource.LoadPrefab(StampConst.StampViewPrefabName).GetComponentInChildren<StampView>();
            // A negative height moves the view one full height below its parent's origin; for
            // example, a sizeDelta.y of 400 gives a local y of -400.
            stamp.transform.localPosition = new Vector3(0, -stamp.transform.sizeDelta.y, 0);
            stamp.transform.localScale = Vector3.one;
            return stamp;
        }
        public StampAnime Anime { get { return anime; } }
        public RectTransform Footer { get { return footer; } }
        public StampScroll StampScroll { get { return stampScroll; } }
        public StampBookScroll BookScroll { get { return bookScroll; } }
        public StampProfile Profile { get { return profile; } }
        public StampMessage Message { get { return message; } }
        public StampWindow Window { get { return window; } }
        public StampLoading Loading { get { return loading; } }
        public UICommonButton SendButton { get { return sendButton; } }
        public StampViewType Type { get { return type; } }
        public StampMode Mode { get { return mode; } }
        public long UserId { get { return userId; } }
        public bool IsFriend { get { return isFriend; } }
        public OtherPlayerProfilePopup MasterProfile { get { return masterProfile; } }
        public Action OnClose {
            get { return onClose; }
            set { onClose = value; }
        }

        /// <summary>
        /// Stores the state exposed by the public properties and calls each child's Init with this
        /// view before any button action is wired.
        /// </summary>
        public void Open(StampViewType type, long userId, bool isFriend, OtherPlayerProfilePopup masterProfile = null, Action onClose = null)
        {
            this.type = type;
            this.userId = userId;
            this.isFriend = isFriend;
            this.masterProfile = masterProfile;
            this.onClose = onClose;

            // Every panel is initialised before the buttons are wired and before OpenView runs, so
            // no button callback or animation callback reaches a panel that has no view yet.
            anime.Init(this);
            stampScroll.Init(this);
            bookScroll.Init(this);
            profile.Init(this);
            message.Init(this);
            window.Init(this);
            loading.Init(this);
            // Room types hide the footer and never get a mode, since SetMode returns early for
            // them; every other type starts hidden without animation.
            if (StampConst.IsRoom(type))
            {
                footer.gameObject.SetActive(false);
            }
            else
            {
                SetMode(StampMode.Hide, true);
            }

            SetLayer();
            modeButton.SetAction(b => SetMode());
            sendButton.SetAction(b => SendMessage(message.Input.text));
            closeButton.SetAction(b => Close());

            // The book contents are refreshed through OpenView's callback instead of straight
            // away.
            anime.OpenView(() => bookScroll.RefreshBook());
        }
        public void Close()
        {
            // The book scroll is disposed before the close animation starts, while the stamp
            // scroll and the shared StampResource are disposed only in the callback after it.
            bookScroll.Dispose();
            anime.CloseView(() => {
                stampScroll.Dispose();
                StampResource.Dispose();
                // onClose runs before Destroy, so the callback still sees the view's objects;
                // afterwards unreferenced assets are unloaded and a garbage collection is forced.
                if (onClose != null)
                {
                    onClose();
                }
                Destroy(transform.parent.gameObject);
                Resources.UnloadUnusedAssets();
                GC.Collect();
            });
        }

        /// <summary>
        /// Waits for the canvas to get a world camera and then picks a sorting layer.
        /// ObserveEveryValueChanged checks worldCamera every frame, Where drops null values, and
        /// FirstOrDefault ends the stream after the first camera, so the layer is set once.
        /// </summary>
        private void SetLayer()
        {
            canvas.ObserveEveryValueChanged(c => c.worldCamera)
            .Where(camera => camera != null)
            .FirstOrDefault()
            .Subscribe(camera => {
                // Profile types go on the ui_high layer and every other type on ui_low.
                if (StampConst.IsProfile(type))
                {
                    canvas.sortingLayerName = "ui_high";
                }
                else
                {
                    canvas.sortingLayerName = "ui_low";
                }
            });
        }

        /// <summary>
        /// Toggles between Show and Hide based on the current mode, animated and not forced.
        /// </summary>
        public void SetMode()
        {
            var mode = StampConst.IsHide(this.mode) ? StampMode.Show : StampMode.Hide;
            SetMode(mode);
        }
        /// <summary>
        /// Room types are ignored here, so their mode never changes. The immediate and force flags
        /// are set on anime before ShowStamp or HideStamp is called.
        /// </summary>
        public void SetMode(StampMode mode, bool isImmediately = false, bool isForce = false)
        {
            if (StampConst.IsRoom(type))
            {
                return;
            }

            this.mode = mode;
            anime.SetImmediately(isImmediately).SetForce(isForce);
            if (StampConst.IsShow(mode))
            {
                anime.ShowStamp();
            }
            else
            {
                anime.HideStamp();
            }
        }

        /// <summary>
        /// A stamp is sent with an empty message, and nothing is sent while the book is not
        /// enabled.
        /// </summary>
        public void SendStamp(long stampId)
        {
            if (bookScroll.EnableBook)
            {
                SendBook(stampId, string.Empty);
            }
        }
        /// <summary>
        /// A text message uses stamp id 0 and is skipped when the book is disabled or the input
        /// text is empty.
        /// </summary>
        private void SendMessage(string mes)
        {
            if (bookScroll.EnableBook && mes != string.Empty)
            {
                SendBook(0, mes);
            }
        }

        /// <summary>
        /// Posts to the user this view was opened for. On success the input is cleared only for
        /// text messages and the book is refreshed; on failure the server's message is shown in the
        /// error window.
        /// </summary>
        private void SendBook(long stampId, string mes)
        {
            StampSendDao.Send(this, userId, stampId, mes, result => {
                if (result.result)
                {
                    if (mes != string.Empty)
                    {
                        message.Set(string.Empty);
                    }
                    bookScroll.RefreshBook();
                }
                else
                {
                    window.ShowError(result.message);
                }
            });
        }

        /// <summary>
        /// The window is hidden on both outcomes, but the book is refreshed only on success and
        /// only inside the hide animation's callback.
        /// </summary>
        public void DeleteBook(long deletId)
        {
            StampDeleteDao.Send(this, deletId,
                () => {
                    window.Hide(() => {
                        bookScroll.RefreshBook();
                    });
                },
                e => {
                    window.Hide();
                });
        }
    }

}
