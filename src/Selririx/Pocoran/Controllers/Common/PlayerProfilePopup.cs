/*
 * Fills and opens the player's own profile popup once the mannequin managers are ready. SetupInfo
 * is a coroutine: it polls ManekinManager each frame, asks ManekinProfileManager for a controller,
 * stops camera movement, and writes name, level, ID, biography, counts, avatar thumbnail, trophies
 * and like level into the UI. It then wires the buttons, opens the popup and starts ShowManekin.
 * ShowManekin waits until the opening animation has finished and the controller has arrived before
 * showing the mannequin in place of the flat avatar. Work done here is undone in two places:
 * onBeforeDestroyAction restores the camera and returns the mannequin, and OnDestroy frees the
 * runtime thumbnail texture.
 */
namespace Selririx.Pocoran.Controllers.Common
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using UnityEngine;
    using UnityEngine.UI;
    using UniRx;
    using Selririx.Framework;

    using Selririx.Pocoran.Brains;
    using Selririx.Pocoran.Controller;
    using Selririx.Pocoran.Dao;
    using Selririx.Pocoran.Managers;
    using Selririx.Pocoran.Manager;
    using Selririx.Pocoran.Models;
    using Selririx.Pocoran.Utils;
    using Selririx.Pocoran.Model;
    using Selririx.Pocoran.Util;

    public class PlayerProfilePopup : BasePopup
    {
        public RawImage imgAvatar;

        public Text txtName;

        public Text txtLevel;

        public Text txtUserId;

        public Text txtBiography;

        public Text friendCount;

        public Text likeCount;

        public Button coordeAlbumButton;

        public TrophyUIController trophyUIController;

        public GameObject newMark;

        public RectTransform textBoxTransform;

        public GridLayoutGroup layoutGroup;

        private Texture2D tex2d;

        private ManekinProfileController manekinProfileController;

        [SerializeField] private GameObject likeLevelLabelNode;

        private LikeLevelLabelController likeLevelLabelController;

        [SerializeField] private UICommonButton likeLevelDetailButton;

        [SerializeField] private Text likeLevelText;

        protected override bool isUIOverlay { 
            get { 
                return true;
            }
        }

        public void SetInfo(Action onPositiveAction, Action onClosedAction)
        {
            // SetInfo returns at once; the popup only opens after the coroutine's wait loop ends.
            StartCoroutine(SetupInfo(onPositiveAction, onClosedAction));
        }

        private IEnumerator SetupInfo(Action onPositiveAction, Action onClosedAction)
        {
            // Both the profile mannequin and the others must be initialized; until then the
            // coroutine yields one frame per check.
            while (!ApplicationMonoBehaviour<ManekinManager>.Instance.IsProfileManekinInit()
            ||     !ApplicationMonoBehaviour<ManekinManager>.Instance.IsOthersInit())
            {
                yield return null;
            }

            // マネキンプロフィール用の取得
            SingletonMonoBehaviour<ManekinProfileManager>.Instance.GetManekinProfileController(
                (ManekinProfileController ctrl) =>
            {
                // This callback may run later than the code below it, so ShowManekin polls this
                // field instead of assuming it is already set.
                manekinProfileController = ctrl;
                manekinProfileController.HideManekin();
                manekinProfileController.SetPlayerAvatar();
            }, false);

            // Camera movement stays stopped for as long as the popup lives, and the
            // onBeforeDestroyAction added below turns it back on.
            SingletonMonoBehaviour<CameraMoveManager>.Instance.stopCameraMove = true;

            #region ユーザー情報の反映

            // ユーザー名
            var profile = ApplicationMonoBehaviour<UserDataManager>.Instance.GetProfile();

            txtName.text = profile.GetName();

            // レベル
            txtLevel.text = "Lv." + profile.level;

            // IDコード
            txtUserId.text = "ID:" + profile.GetFriendId();

            // 一言メモ
            txtBiography.text = profile.GetBiography();

            // ステータス情報
            var status = ApplicationMonoBehaviour<UserDataManager>.Instance.GetStatus();
            friendCount.text = status.friendCount.ToString();
            likeCount.text = status.outfitLikeCount.ToString();

            imgAvatar.rectTransform.sizeDelta = new Vector2(282f, 282f);
            var isNewMark = ApplicationMonoBehaviour<BrowsStatusManager>.Instance.CoordinateAlbumStatus;
            newMark.SetActive(isNewMark);

            // サムネイルのテクスチャがあれば表示
            var at = ApplicationMonoBehaviour<UserDataManager>.Instance.GetUserTexture().Find(a => a.GetKey() == "thumb");
            if (at != null)
            {
                at.Load(
                    (texture) =>
                    {
                        // The load finishes asynchronously, so the image may already be destroyed
                        // by the time it returns.
                        if (imgAvatar != null)
                        {
                            if (tex2d == null)
                            {
                                // The texture is created once at zero size and reused. LoadImage
                                // resizes it to the decoded image, and OnDestroy frees it.
                                tex2d = new Texture2D(0, 0, TextureFormat.ARGB32, false);
                            }

                            tex2d.LoadImage(texture);
                            imgAvatar.gameObject.SetActive(true);
                            imgAvatar.texture = tex2d;
                            imgAvatar.enabled = true;
                        }
                    },
                    (exception) =>
                    {
                        if (imgAvatar != null)
                        {
                            // If loading fails, the avatar image is hidden entirely rather than
                            // left empty.
                            imgAvatar.gameObject.SetActive(false);
                        }
                    });
            }

            #endregion

            #region トロフィーの追加
            // トロフィー追加と色置き換えの暫定対応

            Vector3 newTextBoxPosition = textBoxTransform.localPosition;
            if(profile.trophies != null || !profile.trophies.IsNullOrEmpty())
            {
                // At most 12 trophy icons are created, and the same cap is applied to trophyCount
                // below.
                trophyUIController.CreateTrophyIcon(profile.trophies, true, 12);

                int lineItemNum = 12;
                if(layoutGroup.constraint == GridLayoutGroup.Constraint.FixedColumnCount)
                {
                    lineItemNum = layoutGroup.constraintCount;
                }

                int trophyCount = Mathf.Min(profile.trophies.Count(), 12);

                // The rate is the number of trophy rows. For example, 5 trophies with 12 columns
                // give 0.42, which fits on one row, so the text box grows by 100. With 6 columns,
                // 8 trophies give 1.33 and the box keeps its size.
                float rate = (float)trophyCount / (float)lineItemNum;

                // 1行に収まる場合はボックスを伸ばす
                if(rate > 1)
                {
                    newTextBoxPosition = textBoxTransform.localPosition + new Vector3(0, 0, 0);
                }
                else
                {
                    newTextBoxPosition = textBoxTransform.localPosition + new Vector3(0, 100, 0);
                }
            }
            else 
            {
                newTextBoxPosition = textBoxTransform.localPosition + new Vector3(0, 0, 200);
            }

            //トロフィーの大きさ（列数）に合わせて大きさを変更
            Vector3 adjustment = newTextBoxPosition - textBoxTransform.localPosition;

            // The box moves by half of the added height while its height grows by the full amount.
            // With an adjustment of 100 in y, it moves up 50 and gets 100 taller.
            textBoxTransform.localPosition = newTextBoxPosition - new Vector3(0, adjustment.y / 2, 0);
            textBoxTransform.sizeDelta += new Vector2 (adjustment.x, adjustment.y);

            #endregion

            // The first action runs onPositiveAction, or onClosedAction if no positive action was
            // given; the second action is onClosedAction itself.
            SetAction(new Action[2]{ 
                () => 
                {
                    if (onPositiveAction != null)
                    {
                        onPositiveAction();
                    }
                    else if (onClosedAction != null)
                    {
                        onClosedAction();
                    }
                },
                onClosedAction
            });
            onBeforeDestroyAction += () =>
            {
                SingletonMonoBehaviour<CameraMoveManager>.Instance.stopCameraMove = false;
                // The mannequin borrowed in SetupInfo is handed back before the popup is
                // destroyed.
                manekinProfileController.ReturnManekin(true);
            };
            SetCoverClickedAction(onClosedAction);

            if (ApplicationMonoBehaviour<ServerMasterManager>.Instance.SystemConfig.outfitAlbum)
            {
                // Clicks are ignored unless the popup reports idle. After the album popup has been
                // opened with the same close callback, this popup closes itself.
                coordeAlbumButton.OnClickAsObservable().Where(_ => IsIdel).Subscribe(_ =>
                {
                    // 表示中にカメラを移動させると、移動先でポップアップが非表示になくなることへの対応
                    CoordinateAlbumPopupController.ShowPopup(profile, onClosedAction, 0.5f);
                    Close();
                }).AddTo(gameObject);
            }
            else
            {
                coordeAlbumButton.gameObject.SetActive(false);
            }

            likeLevelDetailButton.SetAction(_ =>
            {
                // This popup is only deactivated, not closed, while the like-level stage popup is
                // up, and it is reactivated from that popup's first callback. The button accepts
                // clicks only while the state machine is idle.
                gameObject.SetActive(false);
                LikeLevelStagePopupController.ShowPopup(() => 
                {
                    gameObject.SetActive(true);

                }, null);
            },
            () =>
            {
                return fsm.IsIdle();
            });


            LikeLevelModel currentLikeLevel = status.GetCurrentLikeLevel();
            if (currentLikeLevel != null)
            {
                likeLevelLabelController = LikeLevelLabelController.Create(likeLevelLabelNode.transform);
                likeLevelLabelController.LoadLikeLevelLabel(currentLikeLevel);
                likeLevelLabelController.OnLabelClickAsObservable.Subscribe(_ =>
                {
                    LikeLevelListPopupController.ShowPopup(() => { }, null);
                });

                // The progress text shows weekly likes against the next level's threshold, for
                // example "30/50". At the last level, where there is no next level, it shows the
                // current level's threshold instead.
                LikeLevelModel next = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetNextLikeLevelById(currentLikeLevel.id);

                if (next != null)
                {
                    likeLevelText.text = string.Format("{0}/{1}", status.weeklyLikeCount, next.likeCount);
                }
                else
                {
                    likeLevelText.text = string.Format("{0}/{1}", status.weeklyLikeCount, currentLikeLevel.likeCount);
                }
            }

            Open();
            // The coroutine is started after Open so that it can wait for the opening Animation to
            // finish.
            StartCoroutine(ShowManekin());

            // An analytics event records the opening of the popup together with the profile's
            // account ID.
            ColomeGAUtil.LogEventWithCustomDim(ColomeGAEvent.Category.Popup.ToString(), ColomeGAEvent.Action.Open.ToString(), "プロフィール：" + profile.userAccountId);
        }

        public void SetInfo(Action onClosedAction)
        {
            // In this overload the positive action opens the profile edit popup and passes on the
            // same close callback.
            SetInfo(
                () =>
                {
                    // プロフィール編集ポップアップを開く
                    var popup = ProfileEditPopupController.CreatePopup(onClosedAction);
                },
                onClosedAction);
        }

        private IEnumerator ShowManekin()
        {
            var anim = GetComponent<Animation>();
            // アニメーションが終了するまで待つ
            yield return new WaitWhile(() => 
            {
                return anim.isPlaying;
            });

            // The extra frame after the animation ends comes before the controller is checked and
            // the mannequin is shown.
            yield return null;

            // マネキンプロフィール用の取得ができていない場合は待つ
            while (manekinProfileController == null) { yield return null; }

            // The mannequin is placed under the avatar image at -95 in y, and the flat avatar
            // image is disabled once it is shown.
            manekinProfileController.ShowManekin(imgAvatar.transform, new Vector3(0, -95, 0), () =>
            {
                imgAvatar.enabled = false;
            });
        }

        private void OnDestroy()
        {
            if (tex2d != null)
            {
                // A Texture2D created at runtime is not freed when the popup goes away, so it is
                // destroyed here and the field cleared.
                UnityEngine.Object.DestroyImmediate(tex2d);
                tex2d = null;
            }
        }
    }
}
