/*
 * Drives the album header: three sort buttons, the user's name, level and avatar thumbnail, and an
 * optional banner. Sort clicks are not handled here; each one is published on OnSortButtonClick as
 * a ButtonKind for subscribers. Awake blanks the texts and hides the banner, and Start wires the
 * buttons and then looks up and loads the banner for this placement. The avatar thumbnail
 * controller is created lazily on first use and shared by the thumbnail, user info and like status
 * methods.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

using Selririx.Framework;

using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Debug = UnityEngine.Debug;

namespace Selririx.Pocoran.Controller {
    public class CoordinateAlbumHeaderController : MonoBehaviour {
        public enum ButtonKind {
            Date,
            Like,
            NewAndLastCommentDate
        }

        /// <summary>
        /// Banner slot passed to the server master lookup in LoadBannerImage.
        /// </summary>
        private BannerModel.Placement BANNER_PLACEMENT = BannerModel.Placement.coordinate_album_top;

        [SerializeField]
        private UIImageButton sortByDateButton;

        [SerializeField]
        private UIImageButton sortByLikeButton;

        [SerializeField]
        private UIImageButton sortByNewAndLastCommentDateButton;

        [SerializeField]
        private Text nameText;

        [SerializeField]
        private Text levelText;

        [SerializeField]
        private GameObject avatarThumbImageNode;

        [SerializeField]
        private UIImageButton bannerImage;
        private BannerModel banner;

        [SerializeField]
        private LayoutElement contentLayoutElement;

        private AvatarCircleThumbnailController avatarCircleThumbnailController;
        /// <summary>
        /// Creates the thumbnail controller under avatarThumbImageNode on first access, so every
        /// caller works on the same instance.
        /// </summary>
        private AvatarCircleThumbnailController AvatarCircleThumbnailController {
            get
            {
                if (this.avatarCircleThumbnailController == null)
                {
                    this.avatarCircleThumbnailController = AvatarCircleThumbnailController.Create(this.avatarThumbImageNode.transform);
                }
                return this.avatarCircleThumbnailController;
            }
        }

        private long userAccountId = 0;

        private Models.UserProfile profile;

        /// <summary>
        /// Emits the kind of sort button pressed; each button publishes only its own kind.
        /// </summary>
        public readonly Subject<ButtonKind> OnSortButtonClick = new Subject<ButtonKind>();

        void Awake()
        {
            this.levelText.text = string.Empty;
            this.nameText.text = string.Empty;
            
            // Stays hidden unless a banner sprite finishes loading.
            this.bannerImage.gameObject.SetActive(false);
        }

        void Start() {
            this.sortByDateButton.SetAction(_ =>
            {
                this.OnSortButtonClick.OnNext(ButtonKind.Date);
            }, () => true);
            this.sortByLikeButton.SetAction(_ =>
            {
                this.OnSortButtonClick.OnNext(ButtonKind.Like);
            }, () => true);
            
            this.sortByNewAndLastCommentDateButton.SetAction(_ =>
                                                             {
                                                                 this.OnSortButtonClick.OnNext(ButtonKind.NewAndLastCommentDate);
                                                             }, () => true);
            
            // The second delegate returns true only once a banner model is set, matching the null
            // check in the tap action.
            this.bannerImage.SetAction(_ =>
            {
                if (this.banner != null) {
                    this.banner.OnTouchedAction ();
                }
            }, () => this.banner != null);

            this.LoadBannerImage();
        }

        public void SetUserThumbnailTexture(Texture2D texture)
        {
            this.AvatarCircleThumbnailController.SetAvatarThumbnailImage(texture);
        }
        
        /// <summary>
        /// Keeps the profile for later like-status updates. A passed texture is used directly;
        /// otherwise the thumbnail is loaded from the profile.
        /// </summary>
        public void SetUserInfo(Models.UserProfile userProfile, Texture2D thumbTexture = null) {
            profile = userProfile;

            nameText.text = userProfile.GetName();
            levelText.text = "Lv." + userProfile.level;

            if (thumbTexture == null) {
                this.AvatarCircleThumbnailController.Load(userProfile);
            } else {
                this.AvatarCircleThumbnailController.SetAvatarThumbnailImage(thumbTexture);
            }
        }

        private void LoadBannerImage() {
            // Chooses a banner using the managed current time, the placement and the user's
            // status; with no match, the banner stays hidden.
            BannerModel model = ServerMasterManager.Instance.GetBanner(DateTimeManager.Instance.GetManagedTime(),
                                                                       this.BANNER_PLACEMENT,
                                                                       UserDataManager.Instance.GetStatus());
            if (model == null) {
                return;
            }
			
            this.banner = model;
            SingleAssetBundleManager.Instance.Load<Sprite> (model.GetBundleId ())
                .Subscribe (a => {
                    // A null sprite leaves the banner hidden, even though the model is kept.
                    if (a != null) {
                        this.bannerImage.imgButton.sprite = a;
                        this.bannerImage.gameObject.SetActive(true);

                        var bannerLayoutElement = this.bannerImage.gameObject.GetComponent<LayoutElement>();
                        if (bannerLayoutElement != null && this.contentLayoutElement != null) {
                            // Shrinks the content area by the banner's height so the header and
                            // content keep their combined height.
                            this.contentLayoutElement.preferredHeight -= bannerLayoutElement.preferredHeight;
                        }
                    }
                })
                .AddTo (this.gameObject);
        }

        /// <summary>
        /// Uses the profile stored by SetUserInfo, so it should be called after that.
        /// </summary>
        public void UpdateLikeStatus() {
            this.AvatarCircleThumbnailController.LoadLikeLevelIconByProfile (this.profile);
        }
    }
}
