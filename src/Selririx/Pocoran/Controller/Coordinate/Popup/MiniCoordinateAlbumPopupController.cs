/*
 * Popup that shows another user's outfit album as pages with prev/next arrows, a name, a level and
 * a like total. CreatePopup loads the prefab with alpha 0, makes a cover click close it and
 * attaches it to PopupManager. Open(long) first fetches the user's info and then calls
 * Open(OtherUserInformation), which fills the header, opens the popup and requests the album. The
 * userId field records the latest request, and an async reply for a different user is ignored.
 * Likes coming from the cells update the shown total and are passed on to the caller.
 */
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller.Coordinate.Popup
{

    public class MiniCoordinateAlbumPopupController
        : BasePopup
    {
        public const string Prefab = "Prefabs/Common/MiniCoordinateAlbumPopup";

        [SerializeField]
        private Text levelText;
        [SerializeField]
        private Text nameText;
        [SerializeField]
        private Text likeCountText;
        [SerializeField]
        private UICommonButton prevButton;
        [SerializeField]
        private UICommonButton nextButton;

        [SerializeField]
        private MiniCoordinateAlbumPopupScroller scroller;
        [SerializeField]
        private UICommonButton closeButton;

        [SerializeField]
        private CanvasGroup canvasGroup;

        private long userId;
        private System.Action onCloseAction;

        public static MiniCoordinateAlbumPopupController CreatePopup(System.Action onCloseAction)
        {
            var self = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load<MiniCoordinateAlbumPopupController>(Prefab));
            self.canvasGroup.alpha = 0;
            self.SetCoverClickedAction(() => {
                self.Close();
            });
            SingletonMonoBehaviour<PopupManager>.Instance.Attach(self);
            self.onCloseAction = onCloseAction;
            return self;
        }

        private void Start()
        {
            // The second delegate blocks paging while a snap animation is running or there is no
            // page in that direction.
            prevButton.SetAction((s) => scroller.ShowPrev(), () => !scroller.IsSnapping && scroller.HasPrev());
            nextButton.SetAction((s) => scroller.ShowNext(), () => !scroller.IsSnapping && scroller.HasNext());

            closeButton.SetAction((s) => Close(), () => true);

            // The scroller signals after each snap ends or is cancelled, and the arrow visibility
            // follows the new page.
            scroller.OnScrollObservable.Subscribe((s) =>
            {
                UpdateControllState();
            }).AddTo(this.gameObject);
        }

        private void UpdateControllState()
        {
            // Arrows are hidden, not just disabled, at either end of the album.
            prevButton.gameObject.SetActive(scroller.HasPrev());
            nextButton.gameObject.SetActive(scroller.HasNext());
        }

        public void Open(OtherUserInformation otherUserInfo, System.Action<long> onLikeAction)
        {
            UpdateControllState();

            // The local copy is captured by the callback and compared with the field, so a reply
            // for an earlier Open is dropped.
            var localUserId = userId = otherUserInfo.userProfile.userAccountId;
            nameText.text = otherUserInfo.userProfile.name;
            // Pads the level to three characters, so level 7 shows as "Lv.   7".
            levelText.text = string.Format("Lv. {0, 3}", otherUserInfo.userProfile.level);
            likeCountText.text = otherUserInfo.outfitLikeCount.ToString();

            Open();

            var dao = new OutfitAlbumDao();
            dao.Execute(localUserId,
                (response) => {
                    if (userId != localUserId || this.gameObject == null) {
                        return;
                    }
                    // An empty album closes the popup. Setting userId to -1 first makes any
                    // still-pending reply fail the id check.
                    if (response.Length == 0) {
                        userId = -1;
                        Close();
                        return;
                    }
                    var dataList = new List<CoordinateModel>(response.Length);
                    for (var i = 0; i < response.Length; i++) {
                        dataList.Add(new CoordinateModel(response[i]));
                    }
                    scroller.SetCoordinateModels(dataList, (albumId) =>
                    {
                        // Every like adds to the user's total. The status is marked liked only
                        // when the liked album is the one recorded in outfitAlbumId.
                        otherUserInfo.CountUpLikeCount();
                        if(albumId == otherUserInfo.outfitAlbumId) {
                            otherUserInfo.SetStatusLiked();
                        }

                        if(onLikeAction != null) {
                            onLikeAction(albumId);
                        }
                        likeCountText.text = otherUserInfo.outfitLikeCount.ToString();
                    });
                    // Called again now that the scroller has items; the call at the start of Open
                    // ran before any data existed.
                    UpdateControllState();
                },
                OnError);
        }

        public void Open(long userId, System.Action<long> onLikeAction)
        {
            UpdateControllState();
            // Set before the request so the callback can tell whether a newer Open has superseded
            // it.
            this.userId = userId;
            nameText.text = string.Empty;
            likeCountText.text = string.Empty;

            SingletonMonoBehaviour<OtherUserDataManager>.Instance.Get(
                userId,
                userInfo => {
                    if(this.userId != userId || this.gameObject == null) { return; }
                    Open(userInfo, onLikeAction);
                },
                OnError);
        }

        public override void Close()
        {
            base.Close();
            // Runs on every close path: the cover, the close button and an empty album.
            if(onCloseAction != null) {
                onCloseAction();
            }
        }

        private void OnError(Exception e)
        {
            // Errors from both the user lookup and the album request land here and are logged
            // before OnEnd.
            Debug.LogError(e);
            OnEnd();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }
    }
}
