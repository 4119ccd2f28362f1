/*
 * Shows one coordinate entry in an album list: hearts, like and comment counts, lock badge, option
 * menu and okigae button. Bind fills the item from a CoordinateModel on its first call and sends
 * later calls to ReBind, which reuses the existing like button controller. BindCopy instead
 * mirrors another item and forwards this copy's events to that item's subjects. UpdateView redraws
 * every indicator from the model and isHostUser, and UpdateHearts turns the like count into heart
 * sprites. Click handlers do nothing while CoordinateAlbumOkigae reports busy, and lock, delete
 * and like actions reach the owning list through the Subjects.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using DG.Tweening;

using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Manager;

namespace Selririx.Pocoran.Controller
{
    /// <summary>
    /// コーディネートコンテナ(CoordinateListItemUIPart)の実装部
    /// </summary>
    public class CoordinateListItemUIPart : MonoBehaviour
    {
        [SerializeField]
        GameObject heartImagesParent;
        [SerializeField]
        Image[] heartImages;
        /// <summary>
        /// Heart sprites ordered by level, so each full round of hearts moves to the next sprite,
        /// up to the last entry.
        /// </summary>
        [SerializeField]
        Sprite[] heartImageSprites;
        [SerializeField]
        Text likeCountText;
        [SerializeField]
        UIImageButton commentButton;
        [SerializeField]
        Text commentCountText;
        [SerializeField]
        GameObject commentNewImg;
        [SerializeField]
        UIImageButton optionMenuBtn;
        [SerializeField]
        GameObject optionMenuPos;
        [SerializeField]
        GameObject lockImage;
        [SerializeField]
        GameObject likeButtonNode;
        LikeButtonController likeButtonController;
        [SerializeField]
        UIImageButton okigaeButton;
        [SerializeField]
        Image okigaeOff;
        /// <summary>
        /// Number of likes each heart image stands for; with the default 2 and five hearts, one
        /// full row of hearts is 10 likes.
        /// </summary>
        [SerializeField]
        int likeHeartThreshold = 2;

        /// <summary>
        /// コーディネート情報
        /// </summary>
        CoordinateModel model;
        public CoordinateModel Model { get { return model; } }
        /// <summary>
        /// 自分のアルバムかどうか
        /// </summary>
        bool isHostUser;
        public bool IsHostUser { get { return isHostUser; } }
        public readonly Subject<CoordinateListItemUIPart> OnLockClick = new Subject<CoordinateListItemUIPart>();
        public readonly Subject<CoordinateListItemUIPart> OnDeleteClick = new Subject<CoordinateListItemUIPart>();
        public readonly Subject<CoordinateListItemUIPart> OnLiked = new Subject<CoordinateListItemUIPart>();
        public readonly Subject<CoordinateListItemUIPart> OnContestEntryClick = new Subject<CoordinateListItemUIPart>();

        /// <summary>
        /// Like count from the last heart draw; -1 means nothing has been drawn for the current
        /// model yet, so no punch animation plays.
        /// </summary>
        long currentLikeCount = -1;
        
        /// <summary>
        /// コーディネートコンテナの初期化処理
        /// </summary>
        /// <param name="isHostUser">このアルバムのユーザーかどうか</param>
        /// <param name="model">コーディネート情報</param>
        public void Bind(bool isHostUser, CoordinateModel model)
        {
            // A model is already set, so the item has a like button controller; only the data is
            // swapped instead of creating another button.
            if (this.model != null)
            {
                this.isHostUser = isHostUser;
                ReBind(model);
                return;
            }

            this.isHostUser = isHostUser;
            this.model = model;

            likeButtonController = LikeButtonController.CreateLikeButton(likeButtonNode);
            
            likeButtonController.SetInfo(
                outfitAlbumId: this.model.id,
                isNonLiked: !this.model.isLiked, 
                onClickTerm: () => APIManager.Instance.IsIdle(), 
                onLikeCompleted: (ex) => {
                    // Like results that arrive while okigae is busy are dropped, so OnLiked is not
                    // raised then.
                    if (CoordinateAlbumOkigae.IsBusyOkigae())
                    {
                        return;
                    }

                    if (ex == null)
                    {
                        OnLiked.OnNext(this);
                    }
                });

            commentButton.SetAction((btn) => {
                if (CoordinateAlbumOkigae.IsBusyOkigae())
                {
                    return;
                }

                ShowAlbumCommentPopup();
            } );

            optionMenuBtn.SetAction((btn) => {
                if (CoordinateAlbumOkigae.IsBusyOkigae())
                {
                    return;
                }

                ShowOptionMenu();
            } );
            
            UpdateView();
        }
        
        /// <summary>
        /// Copies the state of source without calling Bind; lock and delete chosen on this copy are
        /// raised on source's subjects with the copy as argument.
        /// </summary>
        public void BindCopy(CoordinateListItemUIPart source)
        {            
            isHostUser = source.IsHostUser;
            model = source.Model;
            
            OnLockClick.Subscribe(_ => source.OnLockClick.OnNext(this)).AddTo(this.gameObject);
            OnDeleteClick.Subscribe(_ => source.OnDeleteClick.OnNext(this)).AddTo(this.gameObject);

            likeButtonController = LikeButtonController.CreateLikeButton(likeButtonNode);

            likeButtonController.SetInfo(
                outfitAlbumId: model.id, 
                isNonLiked: !model.isLiked, 
                onClickTerm: () => APIManager.Instance.IsIdle(), 
                onLikeCompleted: (ex) => {
                    if (CoordinateAlbumOkigae.IsBusyOkigae())
                    {
                        return;
                    }

                    if (ex == null)
                    {
                        // Likes on the copy are reported through the source item's OnLiked, so
                        // listeners of the source see them.
                        source.OnLiked.OnNext(this);
                    }
                });

            commentButton.SetAction((btn) => {
                if (CoordinateAlbumOkigae.IsBusyOkigae())
                {
                    return;
                }

                ShowAlbumCommentPopup();
            } );

            optionMenuBtn.SetAction((btn) => {
                if (CoordinateAlbumOkigae.IsBusyOkigae())
                {
                    return;
                }

                ShowOptionMenu();
            } );
            
            UpdateView();
        }

        /// <summary>
        /// Only the host user's item reacts; for others both the button and its off image keep
        /// their current state.
        /// </summary>
        public void SetupOkigaeButton(bool enable)
        {
            if (isHostUser)
            {
                okigaeButton.gameObject.SetActive(enable);
                if(enable)
                {
                    okigaeButton.SetAction(_ => {
                        if (CoordinateAlbumOkigae.IsBusyOkigae())
                        {
                            return;
                        }
                        // When okigae finishes, FinishOkigae turns this button off again, so each
                        // enable allows one run.
                        CoordinateAlbumOkigae.Instance.StartOkigae(model.id, FinishOkigae);
                    }, () => APIManager.Instance.IsIdle());
                }
                okigaeOff.gameObject.SetActive(!enable);
            }
        }

        void FinishOkigae()
        {
            SetupOkigaeButton(false);
        }

        /// <summary>
        /// HostUserの時にlockの状態を反映する
        /// </summary>
        public void UpdateView()
        {
            likeCountText.text = string.Format("イイネを押された回数：{0,4}", this.model.likeCount);
            likeCountText.gameObject.SetActive(isHostUser);
            optionMenuBtn.gameObject.SetActive(isHostUser);

            lockImage.SetActive(false);
            // Lock badge and the shifted heart position apply only to the host's own items that
            // are not on entry; every other case keeps the lock image hidden.
            if (isHostUser && !model.IsOnEntry)
            {
                optionMenuBtn.gameObject.SetActive(true);
                heartImagesParent.GetComponent<RectTransform>().SetAnchoredPositionX(-90);

                lockImage.SetActive(model.isLocked);
            }

            UpdateCommentCount(model.commentCount);

            commentNewImg.SetActive(model.isNewComment);

            // The like button is shown only to a visitor who has not liked this coordinate yet.
            likeButtonNode.SetActive(!(isHostUser || model.isLiked));

            UpdateHearts();
        }

        private void ReBind(CoordinateModel model)
        {
            // Same model instance means only its fields may have changed, so a redraw is enough
            // and the like animation state is kept.
            if (this.model == model)
            {
                UpdateView();
            }
            else
            {
                this.model = model;
                // Resetting to -1 stops the first draw of the new model from punching a heart for
                // the count difference between two different models.
                currentLikeCount = -1;

                likeButtonController.SetInfo(
                    outfitAlbumId: this.model.id,
                    isNonLiked: !this.model.isLiked,
                    onClickTerm: () => APIManager.Instance.IsIdle(),
                    onLikeCompleted: (ex) => {
                        if (CoordinateAlbumOkigae.IsBusyOkigae())
                        {
                            return;
                        }

                        if (ex == null)
                        {
                            OnLiked.OnNext(this);
                        }
                    });

                UpdateView();
            }
        }

        /// <summary>
        /// Maps likes to sprites, capped at one row per sprite level above the first. Example with
        /// threshold 2, five hearts and three sprites: a row is 10 likes and the cap is 20. For 13
        /// likes the level is 12/10+1 = 2 and ceil(3/2) = 2 hearts, so two hearts get sprite 2 and
        /// three get sprite 1.
        /// </summary>
        void UpdateHearts()
        {
            var heartNum = likeHeartThreshold * heartImages.Length;

            var imgIndex = heartNum * (heartImageSprites.Length - 1);
            
            var showingLikeCount = System.Math.Min(model.likeCount, imgIndex);

            // For 0 likes, integer division gives (0-1)/10 = 0, so the level is 1 and every heart
            // falls back to sprite 0.
            var currentHeartIdx = (int)System.Math.Min((showingLikeCount - 1) / heartNum + 1, heartImageSprites.Length - 1);            
            int showingHeartCount = (int)System.Math.Ceiling((float)(showingLikeCount % heartNum) / likeHeartThreshold);

            // An exact multiple of a row, such as 10 or the capped 20, leaves a remainder of 0;
            // all hearts are then filled at the current level instead of none.
            if (showingLikeCount != 0 && showingLikeCount % heartNum == 0)
            {
                showingHeartCount = heartImages.Length;
            }

            for (var i = 0; i < showingHeartCount; i++)
            {
                heartImages[i].sprite = heartImageSprites[currentHeartIdx];
            }

            for (var i = showingHeartCount; i < heartImages.Length; i++)
            {
                heartImages[i].sprite = heartImageSprites[currentHeartIdx - 1];
            }

            if (currentLikeCount == -1)
            {
                currentLikeCount = model.likeCount;
            }
            
            else if (currentLikeCount != model.likeCount)
            {
                currentLikeCount = model.likeCount;

                // The punch goes to the last filled heart, or to the last heart when none are
                // filled at the current level.
                var puncID = showingHeartCount == 0 ? heartImages.Length - 1 : showingHeartCount - 1;

                heartImages[puncID].transform.DOPunchScale(new Vector3(1.01f, 1.01f), 0.4f);
            }
        }

        public void HideCommentButton()
        {
            commentButton.transform.parent.gameObject.SetActive(false);
        }

        /// <summary>
        /// ColorBlock is a struct, so it is copied, changed and assigned back; a white disabled
        /// color keeps the disabled button from being tinted.
        /// </summary>
        public void DisableCommentButton()
        {
            commentButton.btn.enabled = false;
            
            var colors = commentButton.btn.colors;
            colors.disabledColor = Color.white;
            commentButton.btn.colors = colors;
        }

        public void UpdateCommentCount(long commentCount)
        {
            // The count is written back into the model so a later UpdateView shows the same value.
            model.commentCount = commentCount;
            commentCountText.text = string.Format("コメント：{0}", commentCount);
        }

        /// <summary>
        /// Replaces the normal handler; this one has no okigae busy check and passes the callback
        /// through to the popup.
        /// </summary>
        public void ResetCommentButton(System.Action onCommentPopupDisplayed)
        {
            commentButton.SetAction((btn) => {
                ShowAlbumCommentPopup(onCommentPopupDisplayed);
            } );
        }           

        void ShowAlbumCommentPopup(System.Action onCommentPopupDisplayed = null)
        {
            OutfitAlbumCommentPopup.Create().SetInfo(model, this.transform.parent.gameObject, isHostUser, onCommentPopupDisplayed);
            // Opening the popup counts as reading the comments, so the new-comment flag and its
            // badge are cleared.
            model.isNewComment = false;
            commentNewImg.SetActive(model.isNewComment);
        }

        void ShowOptionMenu()
        {
            // The menu is placed at optionMenuPos; its lock and delete choices raise this item's
            // OnLockClick and OnDeleteClick.
            CoordinateListItemOptionMenuController.Create(optionMenuPos).ShowMenu(model, () => OnLockClick.OnNext(this), () => OnDeleteClick.OnNext(this));
        }
    }
}
