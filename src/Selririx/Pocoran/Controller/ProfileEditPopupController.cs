/*
 * Runs a profile-editing popup that is cloned from a Resources prefab, parented to the overlay
 * canvas, and slid in and out by one animation clip played forward or backward. The owned profile
 * controller holds the edits. Its text fields re-evaluate whether Save is enabled, and Save posts
 * the profile's update JSON, closing only when the result reports success. Closing from the close
 * button or the header asks for confirmation while the profile reports changes. StartClose first
 * runs the caller's callback, then plays the reverse slide and destroys the object once the
 * animation stops.
 */
using System.Collections;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Controllers.Common;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System;

namespace Selririx.Pocoran.Controller
{
    public class ProfileEditPopupController : MonoBehaviour
    {
        public const string Prefab = "Prefabs/Common/ProfileEditPopup";

        [SerializeField]
        CommonHeader header;

        [SerializeField]
        Selririx.Pocoran.Controllers.Profile.OwnedProfileController profile;

        [SerializeField]
        UICommonButton btnClose;
        [SerializeField]
        UICommonButton btnSave;

        [SerializeField]
        RawImage image;

        [SerializeField]
        Material grayScale;
        [SerializeField]
        Animation openCloseAnimation;

        /// <summary>
        /// Decoded thumbnail texture, owned by this popup: created on the first successful load and
        /// released in OnDestroy.
        /// </summary>
        Texture2D tex2d;

        /// <summary>
        /// Checked by every button's enabled predicate; it stays false until Start has wired the
        /// header, the profile fields and the thumbnail load.
        /// </summary>
        bool isReady;
        Action onCloseAction;

        /// <summary>
        /// Rewinds the clip and parks it at one end, so one clip serves both directions: opening
        /// plays from time 0 at speed 1, and closing plays from its full length at speed -1, ending
        /// on the first frame.
        /// </summary>
        AnimationState SetupAnimation(bool isOpen)
        {
            openCloseAnimation.Rewind();
            AnimationState state = openCloseAnimation["slideright_animation"];

            if (isOpen)
            {
                state.speed = 1;
                state.time = 0;
            }
            else
            {
                state.speed = -1;
                state.time = state.length;
            }

            return state;
        }

        /// <summary>
        /// Resets scale to 1 and local position to zero after SetChild, so the popup sits centred
        /// on the overlay canvas whatever transform the prefab stored. The callback is kept for
        /// StartClose.
        /// </summary>
        public static ProfileEditPopupController CreatePopup(Action onCloseAction)
        {
            var obj = GameObject.Instantiate(Resources.Load<ProfileEditPopupController>(Prefab));

            Selririx.Pocoran.Managers.OverlayCanvasManager.Instance.SetChild(obj.gameObject);

            obj.transform.localScale = Vector3.one;
            obj.transform.localPosition = Vector3.zero;

            obj.onCloseAction = onCloseAction;

            return obj;
        }

        /// <summary>
        /// With isConfirm true and pending changes, a two-button popup appears whose OK runs
        /// StartClose and whose Cancel does nothing; in every other case the popup closes at once.
        /// </summary>
        private void Close(bool isConfirm)
        {
            bool isChange = profile.IsChange();

            if (isChange && isConfirm)
            {
                Selririx.Pocoran.Managers.PopupManager.Instance.CreateBasicPopup("変更を破棄して直前の画面に戻ります。\nよろしいですか？", () =>
                    {

                    },
                    new BasicPopup.ButtonInfo(BasicPopup.ButtonType.CANCEL, () => {  }, true),
                    new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK, StartClose, true));
            }
            else
            {
                StartClose();
            }
        }

        void Awake()
        {
            btnClose.SetAction(_ => Close(true), () => isReady);
            // Save is clickable only when the popup is ready, the profile reports a change and all
            // its checks pass.
            btnSave.SetAction(_ =>
                {
                    var dao = new UserProfileUpdateDao();
                    dao.Request(profile.CreateUpdateJson(), result =>
                        {
                            // Validation messages from the response go onto the profile fields
                            // before success is tested, so a rejected save shows its errors and
                            // leaves the popup open.
                            result.SetValidationText(profile);
                            if (result.IsSuccess())
                            {
                                profile.Save();          
                                StartClose();
                            }
                        }, error =>
                        {
                            Debug.LogError(error);
                        });
                }, () => isReady && profile.IsChange() && profile.CheckAll());

            // Starting the slide-in in Awake lets it begin as soon as the prefab is instantiated,
            // before Start runs.
            SetupAnimation(true);
            openCloseAnimation.Play("slideright_animation", PlayMode.StopAll);
        }

        void Start()
        {
            // The header's back action repeats Close(true): it confirms only when the profile has
            // changes.
            header.Init(() =>
                {
                    bool isChange = profile.IsChange();

                    if (isChange)
                    {
                        Selririx.Pocoran.Managers.PopupManager.Instance.CreateBasicPopup("変更を破棄して直前の画面に戻ります。\nよろしいですか？", () =>
                            {
                               
                            },
                            new BasicPopup.ButtonInfo(BasicPopup.ButtonType.CANCEL, () => {}, true),
                            new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK, StartClose, true));
                    }
                    else
                    {
                        StartClose();
                    }
                }, () => isReady);

            profile.Refresh();

            // Each of the four text fields re-runs CheckChange on every edit, so Save's enabled
            // state and grey material follow the current input.
            profile.txtName.OnValueChangedAsObservable().Subscribe(_ => CheckChange());
            profile.txtBiography.OnValueChangedAsObservable().Subscribe(_ => CheckChange());
            profile.txtVisit.OnValueChangedAsObservable().Subscribe(_ => CheckChange());
            profile.txtComing.OnValueChangedAsObservable().Subscribe(_ => CheckChange());

            var dataManager = Selririx.Framework.ApplicationMonoBehaviour<UserDataManager>.Instance;
            UserAvatarTexture thumb = dataManager.GetUserTexture().Find(a => a.kind == "thumb");

            thumb.Load(texture =>
                {
                    // The load can finish after the popup is gone; Unity's overloaded == makes a
                    // destroyed object compare equal to null, so the UI is touched only while it
                    // still exists.
                    if (gameObject != null)
                    {
                        if (tex2d == null)
                        {
                            // A 0×0 placeholder; LoadImage resizes it to the decoded image's
                            // dimensions.
                            tex2d = new Texture2D(0, 0, TextureFormat.ARGB32, false);
                        }

                        tex2d.LoadImage(texture);
                        tex2d.filterMode = FilterMode.Bilinear;

                        image.texture = tex2d;
                        // Sizes the RawImage to the texture's pixel dimensions.
                        image.SetNativeSize();
                        image.enabled = true;
                    }
                }, error =>
                {
                    if (gameObject != null)
                    {
                        image.enabled = false;
                    }
                });

            isReady = true;
        }

        private void CheckChange()
        {
            // Disabling the Button component blocks clicks, and the grayscale material marks that
            // state; null puts back the default material.
            btnSave.btn.enabled = profile.IsChange() && profile.CheckAll();

            btnSave.btn.image.material = (btnSave.btn.enabled) ? null : grayScale;
        }

        void StartClose()
        {
            // The callback fires at the start of closing, before the slide-out has played.
            if (onCloseAction != null) onCloseAction();

            SetupAnimation(false);
            openCloseAnimation.Play("slideright_animation", PlayMode.StopAll);
            StartCoroutine(DestroyOnAnimationEnd());
        }

        /// <summary>
        /// Polls once a second, so destruction can trail the animation's end by up to a second. The
        /// loop also ends if the object is already destroyed.
        /// </summary>
        IEnumerator DestroyOnAnimationEnd()
        {
            while (gameObject != null)
            {
                if (openCloseAnimation.isPlaying)
                {
                    yield return new WaitForSeconds(1.0f);
                    continue;
                }
                else
                {
                    GameObject.Destroy(gameObject);
                    break;
                }
            }
        }

        void OnDestroy()
        {
            if (tex2d != null)
            {
                GameObject.DestroyImmediate(tex2d);
            }
        }
    }
}
