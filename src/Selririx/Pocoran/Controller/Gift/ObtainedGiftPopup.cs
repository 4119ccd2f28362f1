/*
 * Popup that announces a received gift, showing the item, the sending user and a message.
 * ShowPopup loads the prefab from Resources, instantiates it, attaches it to the popup manager and
 * stores the close callback. One of the SetInfo overloads must be called after that, because they
 * give the callback to the cover click and are the only calls to Open. Awake creates the item and
 * friend views under their nodes, so both exist before any SetInfo.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Model.Gift;

namespace Selririx.Pocoran.Controller.Gift {
    public class ObtainedGiftPopup : BasePopup  {
        public const string Prefab = "Prefabs/Popup/ObtainedGiftPopup";

        // Fields
        [SerializeField]
        private GiftItemView giftItemViewPrefab;
        [SerializeField]
        private GiftFriendView giftFriendViewPrefab;

        private GiftItemView gifttItemView;
        private GiftFriendView giftFriendView;

        [SerializeField]
        private GameObject itemViewNode;
        [SerializeField]
        private GameObject friendViewNode;
        
        [SerializeField]
        private UICommonButton okButton;
        [SerializeField]
        private UICommonButton closeButton;

        [SerializeField]
        private Text messageText;

        private Action onCloseAction;

        // Methods
        void Awake ()
        {
            // Passing false to SetParent keeps the prefab's local layout instead of its world
            // position under the node.
            gifttItemView = GameObject.Instantiate (giftItemViewPrefab) as GiftItemView;
            gifttItemView.transform.SetParent (itemViewNode.transform, false);

            giftFriendView = GameObject.Instantiate (giftFriendViewPrefab) as GiftFriendView;
            giftFriendView.transform.SetParent (friendViewNode.transform, false);
        }
        
		/// <summary>
		/// Used when the sender's thumbnail texture is already loaded; the other overload takes an
		/// OtherUserInformation instead.
		/// </summary>
		public void SetInfo(GiftItemModel item, GiftUserModel user, Texture thumbnailTexture, string message)
		{
			gifttItemView.SetModel (item);

            giftFriendView.SetThumbnailMaskEnabled (false);
            giftFriendView.SetUser (user, thumbnailTexture);

			messageText.text = message;
            // onCloseAction is set only by ShowPopup, so SetInfo must follow ShowPopup for the
            // cover click to run it.
            SetCoverClickedAction (onCloseAction);

            Open ();
		}

        public void SetInfo(GiftItemModel item, OtherUserInformation otherUserInfo, string message)
        {
            gifttItemView.SetModel (item);

            giftFriendView.SetThumbnailMaskEnabled (false);
            giftFriendView.SetUser (otherUserInfo);

            messageText.text = message;
            SetCoverClickedAction (onCloseAction);
            
            Open ();
        }

        public static ObtainedGiftPopup ShowPopup(Action onCloseAction)
        {
            var popupPrefab = Resources.Load<ObtainedGiftPopup> (Prefab);
            var instance = GameObject.Instantiate (popupPrefab);
            
            PopupManager.Instance.Attach (instance);
            // Assigned after Attach and before returning, so it is in place for the caller's
            // SetInfo.
            instance.onCloseAction = onCloseAction;

            return instance;
        }
    }
}
