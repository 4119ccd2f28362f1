/*
 * Shows one pending friend request in a row: the sender's name, biography, level and circular
 * avatar. SetInfos fills the texts, creates the avatar thumbnail once and loads it, then rebuilds
 * three tap streams that each report the profile or the whole request they were built from.
 * Refresh reloads the avatar from the request stored by the last SetInfos.
 */
using System;
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Triggers;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
	public class FriendRequestThumbnailController : UIMonoBehaviour
	{
		private AvatarCircleThumbnailController avatarThumbnail;

		public GameObject avatarThumbnailNode;

		public Text nameText;

		public Text biographyText;

		public Text levelText;

		public Button visitButton;

		public Button friendRequestCancelButton;

		private ProfileWithThumbnail profileWithThumbnail;

		public IObservable<UserProfile> OnTapThumbnailAsObservable { get; private set; }

		public IObservable<UserProfile> OnTapVisitButtonAsObservable { get; private set; }

		public IObservable<ProfileWithThumbnail> OnTapCancelButtonAsObservable { get; private set; }

		public void SetInfos(ProfileWithThumbnail profileWithThumbnail)
		{
			this.profileWithThumbnail = profileWithThumbnail;
			UserProfileForFriendSqliteOnRequest profile = profileWithThumbnail.profile;
			string name = profile.GetName();
			// Names longer than 12 characters are cut to 12 and given an ellipsis, so a
			// 14-character name shows its first 12 characters plus "…". A name of exactly 12 stays
			// whole.
			if (name.Length > 12)
			{
				name = name.Substring(0, 12) + "\u2026";
			}
			nameText.text = name;
			biographyText.text = profile.GetBiography();
			levelText.text = "Lv." + profile.level;
			// The avatar controller is created on the first call only and reused when the row is
			// filled again.
			if (avatarThumbnail == null)
			{
				avatarThumbnail = AvatarCircleThumbnailController.Create(avatarThumbnailNode.transform, null);
			}
			avatarThumbnail.Load(profile, 0u, profileWithThumbnail.maskedThumb, profileWithThumbnail.thumb, null);
			// Each call replaces these observables, and their selectors capture this call's
			// values. Callers should subscribe after SetInfos, because the properties are null
			// before the first call and older subscriptions keep reporting the earlier profile.
			OnTapThumbnailAsObservable = Observable.Select(ObservableCustomTriggerExtensions.OnShortPointerClickAsObservable(avatarThumbnail), (Func<UnityEngine.EventSystems.PointerEventData, UserProfile>)((UnityEngine.EventSystems.PointerEventData _) => profile));
			OnTapVisitButtonAsObservable = Observable.Select(ObservableCustomTriggerExtensions.OnShortPointerClickAsObservable(visitButton), (Func<UnityEngine.EventSystems.PointerEventData, UserProfile>)((UnityEngine.EventSystems.PointerEventData _) => profile));
			OnTapCancelButtonAsObservable = Observable.Select(ObservableCustomTriggerExtensions.OnShortPointerClickAsObservable(friendRequestCancelButton), (Func<UnityEngine.EventSystems.PointerEventData, ProfileWithThumbnail>)((UnityEngine.EventSystems.PointerEventData _) => profileWithThumbnail));
		}

		public void Refresh()
		{
			// Does nothing until SetInfos has run at least once.
			if (avatarThumbnail != null && profileWithThumbnail != null)
			{
				UserProfileForFriendSqliteOnRequest profile = profileWithThumbnail.profile;
				avatarThumbnail.Load(profile, 0u, profileWithThumbnail.maskedThumb, profileWithThumbnail.thumb, null);
			}
		}
	}
}
