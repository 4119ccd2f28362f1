/*
 * Drives a patrol menu button that switches between two modes and can start a random room visit.
 * The mode is an int stored under PatrolMenuKey in PlayerPrefs. Start restores the button sprite
 * from the saved value, shows a one-time hint on the first press, and turns a press held longer
 * than 1.5 seconds into a mode flip with a confirmation popup. RandomVisit asks VisitRandomDao for
 * a host and loads the OtherRoom scene with that host's ids, or calls onAlone when none comes
 * back.
 */
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;
using System.Collections.Generic;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controllers
{
    public class RoomMenuePatrol : UICommonButton
    {
        const string FriendPatrolImgPath = "Sprite/Menu/menu_friend_patrol";
        const string RoomPatrolImgPath = "Sprite/Menu/menu_room_patrol";
        public static readonly string PatrolMenuKey = "patrolMenu";
        void Start()
        {
            // GetInt returns 0 for a missing key, so a fresh install keeps the default room patrol
            // sprite, and any nonzero value shows the friend sprite.
            if (PlayerPrefs.GetInt(PatrolMenuKey) != 0) {
                btn.image.sprite = Resources.Load<Sprite>(FriendPatrolImgPath);
            }
            // Fires only while PatrolMenuKey has never been written; writing 0 below marks the
            // hint as shown, so it appears once even though 0 is also the default mode.
            this.btn.OnPointerDownAsObservable()
                .Where(_ => !PlayerPrefs.HasKey(PatrolMenuKey))
                .Subscribe(_ =>
                {
                    PopupManager.Instance.CreateBasicPopup("巡かいボタンを長押しすると、\n巡かいボタンのモード切り替えができます。\n※モードは「お返し」と「友だち」の２種類です。", 
                                       () => PopupCover.Instance.Hide("del"), new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK, () => PopupCover.Instance.Hide("del")));
                    PlayerPrefs.SetInt(PatrolMenuKey, 0);
                    PlayerPrefs.Save();
                });

            // Shared by the hold stream and the popup callbacks: time accumulates the hold
            // duration, and popupOpen blocks a second toggle until the popup is closed.
            bool popupOpen = false;
            float time = 0.0f;
            var observable = this.gameObject.AddComponent<UniRx.Triggers.ObservableEventTrigger>();
            // Each press resets time and opens a per-frame window that closes on release;
            // RepeatSafe resubscribes so every later press opens a new window.
            this.UpdateAsObservable()
                .SkipUntil(observable.OnPointerDownAsObservable().Do(_ => time = 0.0f))
                .TakeUntil(observable.OnPointerUpAsObservable())
                .RepeatSafe()
                .Where(_ =>
                {
                    // Frames where the brain FSM is not idle are dropped without adding to time,
                    // so a hold only counts while idle.
                    if (!ColomeUtil.GetCurrentBrainFsm().IsIdle())
                        return false;
                    time += Time.deltaTime;
                    // At 60 fps, about 90 idle frames of holding pass 1.5 seconds; once popupOpen
                    // is set, further frames in the same hold are ignored.
                    return time > 1.5f && !popupOpen;
                })
                .Subscribe(_ =>
                {
                    popupOpen = true;
                    int menu = PlayerPrefs.GetInt(PatrolMenuKey);
                    string message = "友だち巡かいモードに設定しました。\n友だちにのみ、巡かい訪問します。\n\n※巡かいボタン長押しで\nお返しモードに戻せます。";
                    // menu is the value before the flip: 0 switches to friend mode and shows its
                    // sprite, and anything else switches back to room mode.
                    if (menu == 0)
                    {
                        btn.image.sprite = Resources.Load<Sprite>(FriendPatrolImgPath);
                    }
                    else
                    {
                        message = "お返し巡かいモードに設定しました。\n\n※巡かいボタン長押しで\n友だちモードに戻せます。";
                        btn.image.sprite = Resources.Load<Sprite>(RoomPatrolImgPath);
                    }
                    // Both the close callback and the OK button reset time and popupOpen, which
                    // re-arms the long press.
                    PopupManager.Instance.CreateBasicPopup(message, () =>
                    {
                        time = 0.0f;
                        popupOpen = false;
                        PopupCover.Instance.Hide("del");
                    }, new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK, () =>
                    {
                        time = 0.0f;
                        popupOpen = false;
                        PopupCover.Instance.Hide("del");
                    }));
                    // Stores the flipped value, so 0 becomes 1 and 1 becomes 0; any other stored
                    // value also becomes 0.
                    PlayerPrefs.SetInt(PatrolMenuKey, menu == 0 ? 1 : 0);
                    PlayerPrefs.Save();
                }).AddTo(gameObject);
        }

        public void RandomVisit(System.Action<System.Exception> onError, System.Action onAlone)
        {
            var dao = new VisitRandomDao();
            // A null result or a userAccountId of 0 means no host was found; onAlone is optional
            // and skipped when null, and onError is handed to the DAO unchanged.
            dao.Download(a =>
            {
                if (a == null || a.userAccountId == 0)
                {
                    if (onAlone != null)
                        onAlone();
                    return;
                }
                var parameters = new Dictionary<string, object>();
                parameters.Add("roomHostUserId", a.userAccountId);
                parameters.Add("roomTerritoryId", a.homeId);
                Selririx.Framework.ApplicationMonoBehaviour<SceneManager>.Instance.Load(SceneManager.SceneName.OtherRoom, parameters);
            }, onError);
        }
    }
}
