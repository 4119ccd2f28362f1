/*
 * Backs a popup with two slide toggles for game and friend push notifications. SetInfo seeds the
 * local flags and the toggles from the stored preference, and later toggle flips update only those
 * flags. Closing, by the popup's action or by a cover click, runs SendPreferenceNotification: it
 * writes changed flags into the preference and sends them, and while either flag is on it
 * registers the device token if one is returned.
 */
using Selririx.Framework;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Util;
using System;
using UniRx;

namespace Selririx.Pocoran.Controllers.Config
{
    public class NotificationConfigPopupController : Common.BasePopup
    {
        public SlideToggle gameToggle;
        public SlideToggle friendToggle;

        /// <summary>
        /// Working copies; the stored preference is not touched until the popup closes.
        /// </summary>
        private bool isGameEnabled;
        private bool isFriendEnabled;

        void OnGameToggleChanged(bool isChecked)
        {
            isGameEnabled = isChecked;
        }

        void OnFriendToggleChanged(bool isChecked)
        {
            isFriendEnabled = isChecked;
        }

        void SendPreferenceNotification()
        {
            var preference = ApplicationMonoBehaviour<UserDataManager>.Instance.GetPreference();
            // A request goes out only when a flag differs. For example, stored game=true and
            // friend=false with both toggles unchanged sends nothing.
            if (isGameEnabled != preference.notification.game || isFriendEnabled != preference.notification.friend)
            {
                preference.notification.game = isGameEnabled;
                preference.notification.friend = isFriendEnabled;
                var dao = new PushNotifyPreferenceDao();
                dao.Request(isGameEnabled, isFriendEnabled);
            }

            // Subscription runs on every close with either flag on, even when nothing changed.
            if (isGameEnabled || isFriendEnabled)
            {
                string strToken = ColomePluginUtil.CallGetDeviceToken();
                if (!string.IsNullOrEmpty(strToken))
                {
                    var dao = new PushNotifySubscribeDao();
                    dao.Request(strToken);
                }
            }

        }

        public void SetInfo(Action onCloseAction)
        {
            Action act = () =>{
                SendPreferenceNotification();
                if (onCloseAction != null)
                {
                    onCloseAction();
                }
            };

            SetAction(act);
            SetCoverClickedAction(act);

            var preference = ApplicationMonoBehaviour<UserDataManager>.Instance.GetPreference();

            isGameEnabled = preference.notification.game;
            isFriendEnabled = preference.notification.friend;
            // The toggles are set before subscribing, and OnToggleChangeAsObservable skips its
            // first value, so seeding never reaches the change handlers.
            gameToggle.SetOnOrOff(isGameEnabled);
            friendToggle.SetOnOrOff(isFriendEnabled);


            gameToggle.OnToggleChangeAsObservable().Subscribe(value => OnGameToggleChanged(value));
            friendToggle.OnToggleChangeAsObservable().Subscribe(value => OnFriendToggleChanged(value));

            Open();
        }
    }
}
