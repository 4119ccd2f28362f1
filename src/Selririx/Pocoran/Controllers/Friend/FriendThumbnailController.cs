/*
 * Renders one row of the friend list and exposes its taps as observables. Awake builds the visit
 * and warp streams, which read UserInfo when a tap happens, so SetInfos must run before any tap
 * can give them a user. SetInfos fills in the name, biography and level, the four task marks, the
 * new mark and whether warping is possible. It also creates the avatar on first use and forwards
 * that avatar's taps through OnTapThumbnailAsObservable. TaskIcon pairs two images, and its
 * completion state is nothing more than the visibility of the finished image.
 */
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Triggers;
using Selririx.Pocoran.Utils;
using System;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controllers.Friend
{
    [Serializable]
    public class TaskIcon
    {
        public Image taskImage;
        public Image finishedImage;

        /// <summary>
        /// There is no backing field: showing or hiding the finished overlay is the stored state,
        /// so the getter reflects any other code that toggles that object.
        /// </summary>
        public bool Completed
        {
            get
            {
                return finishedImage.gameObject.GetActive();
            }
            set
            {

                finishedImage.gameObject.SetActive(value);
            }
        }
    }

    public class FriendThumbnailController : UIMonoBehaviour
    {

        public GameObject avatarThumbnailNode;
        AvatarThumbnailController avatarThumbnailController;

        public Text nameText;
        public Text biographyText;
        public Text levelText;
        public Image newMark;

        public TaskIcon visitIcon;
        public TaskIcon greetingIcon;
        public TaskIcon donateIcon;
        public TaskIcon wateringIcon;

        public Button visitButton;
        public Button warpButton;

        public IObservable<PhotonRoom> OnTapWarpButtonAsObservable { get; private set; }
        public IObservable<UserProfile> OnTapVisitButtonAsObservable { get; private set; }

        public Subject<OtherUserInformation> OnTapThumbnailAsObservable = new Subject<OtherUserInformation>();

        public OtherUserInformation UserInfo { get; set; }

        void Awake()
        {
            // Turnイベントで遷移の判断ができないのでVisitButtonで判断する
            OnTapVisitButtonAsObservable = visitButton.OnShortPointerClickAsObservable().Select(_ => UserInfo.userProfile);
            OnTapWarpButtonAsObservable = warpButton.OnClickAsObservable().Select(_ => UserInfo.photonRoom);
        }

        public void SetInfos(OtherUserInformation userInfo, TextureCache texCache)
        {
            UserInfo = userInfo;
            var profile = userInfo.userProfile;
            var texture = userInfo.userAvatarImage;

            string userName = profile.GetName();
            // Long names are cut to 12 characters plus an ellipsis. For example, a 14-character
            // name keeps its first 12 characters and becomes 13 characters long.
            if (userName.Length > 12)
            {
                userName = userName.Substring(0, 12) + "…";
            }

            nameText.text = userName;
            biographyText.text = profile.GetBiography();
            levelText.text = "Lv." + profile.level;

            if (avatarThumbnailController == null)
            {
                avatarThumbnailController = AvatarThumbnailController.Create(avatarThumbnailNode.transform, texCache);
                // The subscription is made only together with creation, so rebinding the row never
                // adds a second subscriber. AddTo ends it with this GameObject, and it emits
                // UserInfo as it is at tap time.
                avatarThumbnailController.OnShortPointerClickAsObservable().Select(_ => UserInfo).Subscribe(OnTapThumbnailAsObservable).AddTo(gameObject);
            }
            // The lambda captures this call's userInfo argument rather than the UserInfo property.
            CoroutineCommon.WaitForOneFrame(() => avatarThumbnailController.Load(userInfo));//userinfoの情報から計算で出しているデータがあるので（アイコン）１フレーム後の描写にしている

            visitIcon.Completed = userInfo.isVisited;
            greetingIcon.Completed = userInfo.isGreeted;
            donateIcon.Completed = userInfo.isDonated;
            wateringIcon.Completed = userInfo.isWatered;

            // Warping is enabled only when a room exists and its exitAt is not earlier than
            // DateTime.Now. A room whose exitAt has already passed disables the button.
            if (userInfo.photonRoom == null
                || userInfo.photonRoom.exitAt < DateTime.Now
                )
            {
                warpButton.interactable = false;
            }
            else
            {
                warpButton.interactable = true;
            }

            newMark.gameObject.SetActive(userInfo.isNew);
        }
    }
}
