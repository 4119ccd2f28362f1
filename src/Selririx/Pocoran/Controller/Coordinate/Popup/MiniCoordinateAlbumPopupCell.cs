/*
 * Shows one outfit thumbnail as a page of the mini album and keeps a like button on it until the
 * outfit is liked. SetCoordinateModel downloads the image, starts a delayed loading indicator and
 * rebuilds the like button. Both subscriptions are tied to a throwaway downloadSession object, so
 * destroying that object drops any unfinished download or indicator routine. SetActive scales and
 * tints the image so the focused page stands out from its neighbours. OnLike marks the model
 * liked, reports its id to the caller's action and removes the need for a button.
 */
using DG.Tweening;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Model;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran.Controller.Coordinate.Popup
{
    public class MiniCoordinateAlbumPopupCell
        : Selririx.Framework.UIMonoBehaviour
    {
        [SerializeField]
        private GameObject avatarImageLoadingPrefab;

        [SerializeField]
        private UnityEngine.UI.RawImage avatarImage;

        [SerializeField]
        private GameObject likeButtonNode;

        [SerializeField]
        private float deactiveScale = 0.75f;
        [SerializeField]
        private Color deactiveColor = new Color(0.5f, 0.5f, 0.5f, 0.9f);

        /// <summary>
        /// Starts true, so the first SetActive(true) does nothing and the cell begins full size and
        /// white.
        /// </summary>
        private bool isActived = true;

        public CoordinateModel model;
        private GameObject downloadSession;
        private LikeButtonController likeButtonController;
        private System.Action<long> onLikeAction;
        private bool isLikeEnabled;
        private GameObject avatarImageLoading;

        public void SetActive(bool isActive)
        {
            if(isActive){
                if (isActived) {
                    return;
                }
                isActived = true;

                avatarImage.color = Color.white;
                // Tweens from the current scale, not from deactiveScale, so an interrupted shrink
                // grows back smoothly: 1.0 over 0.15 s after a 0.06 s delay, with OutBack
                // overshooting slightly.
                DOTween.To(() => avatarImage.transform.localScale.x,
                        s => avatarImage.transform.localScale = new Vector3(s, s, 1), 1f, 0.15f)
                    .SetDelay(0.06f).SetEase(Ease.OutBack);
            }else{
                if (!isActived) {
                    return;
                }
                isActived = false;

                avatarImage.color = deactiveColor;
                // Shrinks to deactiveScale (0.75 by default) over 0.2 s; only the x scale is read,
                // and x and y are written together.
                DOTween.To(() => avatarImage.transform.localScale.x,
                        s => avatarImage.transform.localScale = new Vector3(s, s, 1), deactiveScale, 0.2f)
                    .SetEase(Ease.InOutCirc);
            }
        }

        public void SetCoordinateModel(CoordinateModel model, System.Action<long> onLikeAction)
        {
            // A cell reused for the same outfit id keeps its texture and like button instead of
            // downloading again; the incoming model is dereferenced, so it must not be null.
            if(this.model != null && this.model.id == model.id ) {
                return;
            }

            this.model = model;
            // The image stays hidden until the download finishes, and ShowAvatarLoading reads this
            // flag to decide whether a spinner is still needed.
            avatarImage.enabled = false;
            this.onLikeAction = onLikeAction;

            if(downloadSession != null) {
                GameObject.Destroy(downloadSession);
            }
            // Fresh holder object that owns this download's subscriptions; destroying the previous
            // one above drops a download still running for an earlier model.
            downloadSession = new GameObject();
            ObservableWWW.GetWWW(model.thumbnailUrl, APIManager.CreateCommonHeader())
                .Subscribe((www) =>
                {
                    avatarImage.texture = www.textureNonReadable;
                    avatarImage.enabled = true;
                    Destroy(downloadSession);
                    downloadSession = null;
                    HideAvatarLoading();
                })
                .AddTo(downloadSession);
            Observable.FromCoroutine<Unit>(_ => this.ShowAvatarLoading())
                .Subscribe()
                .AddTo(downloadSession);

            // A button left from the previous model is destroyed so a stale like target cannot
            // stay on screen.
            if(likeButtonController != null) {
                if(likeButtonController.gameObject != null) {
                    Destroy(likeButtonController.gameObject);
                }
                likeButtonController = null;
            }

            UpdateView();
        }

        private void UpdateView()
        {
            isLikeEnabled = false;
            if(!model.isLiked) {
                isLikeEnabled = true;
                // The local copy lets the error callback tell whether the field still points at
                // this button, since a later SetCoordinateModel or OnLike may have replaced or
                // cleared it.
                var likeController = likeButtonController = LikeButtonController.CreateLikeButton(likeButtonNode);
                likeButtonController.SetInfo(model.id, true, null, error => {
                    if(likeButtonController == likeController) {
                        likeButtonController = null;
                    }
                    if(likeController != null && likeController.gameObject != null) {
                        GameObject.Destroy(likeController.gameObject);
                    }
                }, OnLike);
            }
        }

        private void OnLike()
        {
            model.isLiked = true;
            model.likeCount++;
            // Cleared so a later SetCoordinateModel does not destroy the button that handled this
            // like; UpdateView then adds no new one because isLiked is now true.
            likeButtonController = null;

            if(onLikeAction != null) {
                onLikeAction(model.id);
            }
            UpdateView();
        }

        private System.Collections.IEnumerator ShowAvatarLoading()
        {
            if (avatarImage.enabled) {
                yield break;
            }
            // Waits one second and then checks again, so a fast download never shows the
            // indicator.
            yield return new WaitForSeconds(1.0f);

            if (avatarImage.enabled) {
                yield break;
            }

            // The indicator is created once and afterwards only toggled, because HideAvatarLoading
            // deactivates it rather than destroying it.
            if (avatarImageLoading != null) {
                avatarImageLoading.SetActive(true);
                yield break;
            }

            avatarImageLoading = GameObject.Instantiate(avatarImageLoadingPrefab) as GameObject;
            avatarImageLoading.transform.SetParent(this.transform);
            // Half scale and centred under the cell.
            avatarImageLoading.transform.localScale = new Vector3(0.5f, 0.5f, 1.0f);
            var rc = avatarImageLoading.GetComponent<RectTransform>();
            rc.anchoredPosition = new Vector2(0, 0);
        }

        public void HideAvatarLoading()
        {
            if (avatarImageLoading != null) {
                avatarImageLoading.SetActive(false);
            }
        }
    }
}
