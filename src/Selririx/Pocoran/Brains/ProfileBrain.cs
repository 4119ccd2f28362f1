/*
 * Edits the player's profile text and saves it to the server, and shows the user's thumbnail
 * image. Awake wires the close and save buttons. Save sends TAP_SAVE and posts
 * profile.CreateUpdateJson through UserProfileUpdateDao. A success saves locally and shows a popup
 * that goes back a scene; a failure or error returns the state machine to idle. EndOfInitialize
 * refreshes the profile, runs CheckChange on each text change, and loads the "thumb" texture into
 * a lazily created Texture2D that OnDestroy frees.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Controllers.Profile;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Utils;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace Selririx.Pocoran.Brains
{
    public class ProfileBrain : BaseBrain<ProfileBrain>
    {
        public CommonHeader header;
        public OwnedProfileController profile;
        public UICommonButton btnClose;
        public UICommonButton btnSave;
        public RawImage image;

        public Material grayScale;

        /// <summary>
        /// 読み込みハンドル.
        /// </summary>
        private Texture2D tex2d;

        /// <summary>
        /// Idle means the active state is named "Idle"; the close, save and header buttons are
        /// gated on it.
        /// </summary>
        public bool IsIdle { get { return fsm.ActiveStateName == "Idle"; } }

        #region Unity
        protected override void Awake()
        {
            base.Awake();

            btnClose.SetAction((target) => { fsm.SendEvent("TAP_CLOSE"); }, () => IsIdle);

            btnSave.SetAction((target) => {
                // TAP_SAVE is sent before the request; every failure path below calls GoIdle,
                // while a success leaves through Back.
                fsm.SendEvent("TAP_SAVE");
                UserProfileUpdateDao dao = new UserProfileUpdateDao();
                dao.Request(profile.CreateUpdateJson(), (result) => {
                    // Validation text is applied to the profile for every result, successful or
                    // not.
                    result.SetValidationText(profile);
                    if (result.IsSuccess())
                    {
                        // 成功したら保存
                        profile.Save();
                        // The same callback serves the popup's close and its CLOSE button, so
                        // either way goes back one scene.
                        Action popCallback = () => ApplicationMonoBehaviour<SceneManager>.Instance.Back();
                        SingletonMonoBehaviour<PopupManager>.Instance.CreateBasicCoverPopup("保存しました", popCallback, new BasicPopup.ButtonInfo(BasicPopup.ButtonType.CLOSE, popCallback));
                    } else {
                        fsm.GoIdle();
                    }
                }, (error) => fsm.GoIdle());
            }, () => IsIdle && profile.IsChange() && profile.CheckAll());
        }

        void Start()
        {
            // Camera movement is stopped while this screen is open, and nothing in this class sets
            // the flag back.
            SingletonMonoBehaviour<CameraMoveManager>.Instance.stopCameraMove = true;
        }

        protected override IEnumerator EndOfInitialize()
        {
            header.Init(() => fsm.SendEvent("TAP_CLOSE"), () => IsIdle);
            // The profile is refreshed before the change subscriptions below, and each of the four
            // text fields then reruns CheckChange on every edit.
            profile.Refresh();

            profile.txtName.OnValueChangeAsObservable().Subscribe((a) => CheckChange());
            profile.txtBiography.OnValueChangeAsObservable().Subscribe((a) => CheckChange());
            profile.txtVisit.OnValueChangeAsObservable().Subscribe((a) => CheckChange());
            profile.txtComing.OnValueChangeAsObservable().Subscribe((a) => CheckChange());

            var thumb = ApplicationMonoBehaviour<UserDataManager>.Instance.GetUserTexture().Find((a) => a.kind == "thumb");
            thumb.Load((b) =>
            {
                // The GameObject is checked before the UI is touched, since the load callback can
                // arrive later.
                if(this.gameObject != null) {
                    // The texture starts at 0x0 and is created only once; LoadImage resizes it to
                    // the decoded image, so later loads reuse it.
                    if (tex2d == null) tex2d = new Texture2D(0, 0, TextureFormat.ARGB32, false);
                    tex2d.LoadImage(b);
                    image.texture = tex2d;
                    // This sizes the RawImage to the texture's pixel size.
                    image.SetNativeSize();
                    image.enabled = true;
                }
            }, (error) => {
                if(this.gameObject != null) {
                    image.enabled = false;
                }
            });

            yield return null;
        }

        void OnIdle()
        {
        }

        void CheckChange()
        {
            // This uses the save button's condition without IsIdle: the button is enabled only
            // when something changed and all checks pass.
            btnSave.btn.enabled = profile.IsChange() && profile.CheckAll();
            // Disabled buttons get the grayscale material, and enabling restores the default
            // material by setting null.
            btnSave.btn.image.material = btnSave.btn.enabled ? null : grayScale;
        }

        void OnDestroy()
        {
            if(tex2d != null) {
                // A runtime-created texture is not freed with the GameObject, so it is destroyed
                // here.
                DestroyImmediate(tex2d);
            }
        }
        #endregion
    }
}
