/*
 * Shows one user in the recommend or search list and exposes its taps as observables. SetInfos
 * exits early when the row is already bound to the same account, refreshing only the like-level
 * icon. Otherwise SetFromSqlite reads that account's profile from the local database, writes it
 * into the result and stores the result in the field. The row then loads the avatar, sets whether
 * a friend request is possible and fills the texts. The visit, request and thumbnail streams all
 * read the stored result at tap time, so a reused row reports its current user.
 */
using System;
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Triggers;
using Selririx.Pocoran.Utils;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controllers.Friend
{
    public class UserThumbnailController : UIMonoBehaviour
    {
        [SerializeField]
        GameObject avatarThumbnailNode;
        AvatarCircleThumbnailController avatarThumbnail;

        public Text nameText;
        public Text biographyText;
        public Text levelText;

        public Button visitButton;
        public Button friendRequestButton;

        UserSearchResult userSearchResult;

        /// <summary>
        /// Fed by taps on the avatar image and exposed only as a read-only observable.
        /// </summary>
        Subject<UserProfile> onTapThumbnail = new Subject<UserProfile>();

        public System.IObservable<UserProfile> OnTapThumbnailAsObservable { get { return onTapThumbnail; } }

        public System.IObservable<UserProfile> OnTapVisitButtonAsObservable { get; private set; }

        public System.IObservable<UserSearchResult> OnTapRequestButtonAsObservable { get; private set; }

        public List<UserProfileForFriendRecommendSqlite> profileList = new List<UserProfileForFriendRecommendSqlite>();
        public List<UserAvatarTextureSqliteForMaskedThumb> maskedThumbList = new List<UserAvatarTextureSqliteForMaskedThumb>();
        public List<UserAvatarTextureSqliteForThumb> thumbList = new List<UserAvatarTextureSqliteForThumb>();

        void Awake()
        {
            OnTapVisitButtonAsObservable = visitButton.OnShortPointerClickAsObservable().Select(_ => userSearchResult.userProfile);
            OnTapRequestButtonAsObservable = friendRequestButton.OnClickAsObservable().Select(_ => userSearchResult);
        }

        public void SetInfos(UserSearchResult userSearchResult, Selririx.Pocoran.Utils.TextureCache texCache)
        {

            // This check relies on the userProfile that an earlier SetFromSqlite wrote into the
            // stored result. When the account matches, the database read and the full redraw are
            // skipped.
            if (this.userSearchResult != null && this.userSearchResult.userProfile.userAccountId == userSearchResult.userProfile.userAccountId)
            {
                if (avatarThumbnail != null)
                {
                    avatarThumbnail.LoadLikeLevelIconByProfile(userSearchResult.userProfile);
                }
                return;
            }
            UserProfileForFriendRecommendSqlite profile;
            bool isMaskedThumb;
            UserAvatarTexture thumbnail;
            // This call must come before the subscription and the texts below. It replaces
            // userProfile with the local database copy and sets this.userSearchResult, which both
            // of them read.
            SetFromSqlite(userSearchResult, out profile, out isMaskedThumb, out thumbnail);
            if (avatarThumbnail == null)
            {
                avatarThumbnail = AvatarCircleThumbnailController.Create(avatarThumbnailNode.transform, texCache);
                // The subscription is made once, when the avatar is created. It looks up
                // this.userSearchResult at each tap, so later rebinds of the row are reflected.
                avatarThumbnail.Image.OnShortPointerClickAsObservable().Select(_ => this.userSearchResult.userProfile).Subscribe(onTapThumbnail);
            }

            avatarThumbnail.Load(profile, 2, userSearchResult.thumb, userSearchResult.maskedThumb, null);

            // A request is allowed only for a non-friend with no pending request in either
            // direction. For example, IsFriend false with IsRequesting true leaves the button
            // disabled.
            friendRequestButton.interactable = !userSearchResult.IsFriend;
            if (userSearchResult.IsRecieved || userSearchResult.IsRequesting)
            {
                friendRequestButton.interactable = false;
            }

            // Same truncation as the friend row: more than 12 characters become the first 12 plus
            // an ellipsis.
            string userName = profile.GetName();
            if (userName.Length > 12)
            {
                userName = userName.Substring(0, 12) + "…";
            }
            nameText.text = userName;
            biographyText.text = profile.GetBiography();
            levelText.text = "Lv." + profile.level;
        }

        /// <summary>
        /// Every lookup is keyed by userAccountId on the result, so that id must already be set.
        /// The list controller's RecommendResult copies it from the profile before it saves
        /// anything. If a masked thumbnail row exists, it is preferred over the plain one. The
        /// result is stored in the field as the last step.
        /// </summary>
        private void SetFromSqlite(UserSearchResult userSearchResponse, out UserProfileForFriendRecommendSqlite profile, out bool isMaskedThumb, out UserAvatarTexture thumbnail)
        {
            var rdb = ApplicationMonoBehaviour<Rdb>.Instance;
            long userAccountId = userSearchResponse.userAccountId;
            profile = rdb.GetDataByKey<UserProfileForFriendRecommendSqlite>(userAccountId);
            userSearchResponse.userProfile = profile;

            isMaskedThumb = rdb.GetDataByKey<UserAvatarTextureSqliteForMaskedThumb>(userAccountId) != null;

            var maskedThumb = rdb.GetDataByKey<UserAvatarTextureSqliteForMaskedThumb>(userAccountId);
            var thumb = rdb.GetDataByKey<UserAvatarTextureSqliteForThumb>(userAccountId);

            thumbnail = isMaskedThumb ? (UserAvatarTexture)maskedThumb : thumb;

            this.userSearchResult = userSearchResponse;
        }
    }
}
