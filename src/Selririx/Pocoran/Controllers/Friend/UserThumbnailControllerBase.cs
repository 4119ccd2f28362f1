/*
 * Base for user thumbnail rows. Create instantiates a prefab under a parent with unit scale.
 * SetInfos fills the texts and rebuilds both tap streams so that they emit the shown profile's
 * account id.
 */
using System;
using Selririx.Framework;
using Selririx.Pocoran.Manager;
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
    public class UserThumbnailControllerBase : UIMonoBehaviour
    {
        public Image avatarImage;
        public Text nameText;
        public Text biographyText;
        public Text levelText;

        public Button visitButton;

        Dictionary<long, object> data;
        /// <summary>
        /// SetParent keeps the world transform, so the scale is reset to one afterwards to undo any
        /// parent scaling. The prefab itself is not modified.
        /// </summary>
        public static T Create<T>(T prefab, RectTransform parent) where T : UserThumbnailControllerBase
        {
            var instance = Instantiate(prefab);
            instance.transform.SetParent(parent);
            instance.transform.localScale = Vector3.one;
            return instance;
        }

        public System.IObservable<long> OnTapThumbnailAsObservable { get; protected set; }
        public System.IObservable<long> OnClickVisitButtonAsObservable { get; protected set; }

        /// <summary>
        /// Each call replaces both stream properties. Anyone still subscribed to an earlier stream
        /// keeps getting the earlier profile's id, so subscriptions belong after SetInfos.
        /// </summary>
        public virtual void SetInfos(UserProfile profile)
        {
            Debug.LogWarning("BaseSetInfos");
            nameText.text = profile.GetName();
            biographyText.text = profile.GetBiography();
            levelText.text = "Lv." + profile.level;

            OnTapThumbnailAsObservable = avatarImage.OnShortPointerClickAsObservable().Select(_ => profile.userAccountId);
            OnClickVisitButtonAsObservable = visitButton.OnClickAsObservable().Select(_ => profile.userAccountId);
        }
    }
}
