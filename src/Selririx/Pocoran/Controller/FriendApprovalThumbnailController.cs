/*
 * Shows one friend request entry. SetInfos stores the profile pair, fills the truncated name,
 * biography and level, and loads the circular thumbnail from the pair's masked and raw textures.
 * It then exposes observables for taps on the thumbnail, approve and refuse. Refresh reloads the
 * thumbnail from the stored pair and does nothing before SetInfos.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Selririx.Framework;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Triggers;

namespace Selririx.Pocoran.Controller {
	public class FriendApprovalThumbnailController : UIMonoBehaviour {

		AvatarCircleThumbnailController avatarThumbnail;
		public GameObject avatarThumbnailNode;
		public Text nameText;
		public Text biographyText;
		public Text levelText;
		public Button friendApprovalButton;
		public Button friendRefuseButton;

		/// <summary>
		/// These observables are replaced on every SetInfos, so callers subscribe after SetInfos.
		/// Subscriptions taken earlier keep emitting the profile captured by the earlier call.
		/// </summary>
		public System.IObservable<UserProfile> OnTapThumbnailAsObservable { get; private set; }
		public System.IObservable<ProfileWithThumbnail> OnTapApprovalButtonAsObservable { get; private set; }
		public System.IObservable<ProfileWithThumbnail> OnTapRefuseButtonAsObservable { get; private set; }

		private ProfileWithThumbnail profileWithThumbnail;

		public void SetInfos(ProfileWithThumbnail profileWithThumbnail)
		{
			this.profileWithThumbnail = profileWithThumbnail;

			UserProfileForFriendSqliteOnRequest profile = profileWithThumbnail.profile;

			string displayName = profile.GetName();
			// Names over 12 characters are cut to 12 plus an ellipsis. A 15-character name shows
			// its first 12 characters and "…"; a 12-character name is unchanged.
			if (displayName.Length > 12)
			{
				displayName = displayName.Substring(0, 12) + "…";
			}

			nameText.text = displayName;
			biographyText.text = profile.GetBiography();
			levelText.text = "Lv." + profile.level;

			if (avatarThumbnail == null)
			{
				// Created once and reused when the entry is filled again.
				avatarThumbnail = AvatarCircleThumbnailController.Create(avatarThumbnailNode.transform);
			}

			avatarThumbnail.Load(profile, 0, profileWithThumbnail.maskedThumb, profileWithThumbnail.thumb);

			// A thumbnail tap emits the profile as UserProfile, while both buttons emit the whole
			// ProfileWithThumbnail so the handler also gets the textures.
			OnTapThumbnailAsObservable = avatarThumbnail.OnShortPointerClickAsObservable().Select(_ => (UserProfile)profile);
			OnTapApprovalButtonAsObservable = friendApprovalButton.OnShortPointerClickAsObservable().Select(_ => profileWithThumbnail);
			OnTapRefuseButtonAsObservable = friendRefuseButton.OnShortPointerClickAsObservable().Select(_ => profileWithThumbnail);
		}

		public void Refresh()
		{
			if (avatarThumbnail != null && profileWithThumbnail != null)
			{
				var profile = profileWithThumbnail.profile;

				avatarThumbnail.Load(profile, 0, profileWithThumbnail.maskedThumb, profileWithThumbnail.thumb);
			}
		}
	}
}
