/*
 * Decides which menu badges to show by combining stored "last viewed" times for each category with
 * new-notification flags. Times come from BrowsStatusGetDao into datas, keyed by lowercased Key
 * names. Owned item lists come from UserDataManager and OwnedItemManager, and an item badge lights
 * when any item was obtained at or after its category's stored time. Check records a new time into
 * pool and sends the key with BrowsStatusUpdateDao, but Get only sees that time after Commit
 * copies pool into datas. The required list forces a badge on regardless of data, and the
 * notification-backed flags read and write the NewNotificationResponse loaded by
 * LoadNewNotification.
 */
using System;
using System.Collections.Generic;

using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;

using UniRx;

using UnityEngine;

namespace Selririx.Pocoran.Manager
{
    public class BrowsStatusManager : ApplicationMonoBehaviour<BrowsStatusManager>
    {
        /// <summary>
        /// Each name is lowercased with ToString().ToLower() and used as the key in datas, in pool
        /// and in the update request; for example Key.GardenIten becomes "gardeniten", so renaming
        /// a member changes which stored value it reads.
        /// </summary>
        public enum Key
        {
            Unknown = -1,
            Present,
            AvatarItem,
            InteriorItem,
            GardenIten,
            Friend,
            FriendActivities,
            FriendReceived,
            CommodityItem,
            Stamp,
        }

        /// <summary>
        /// Stored times by lowercased key. The field stays null until the first successful
        /// BrowsStatusGetDao response, and Get and Commit treat null as not loaded.
        /// </summary>
        private Dictionary<string, object> datas;
        /// <summary>
        /// Times recorded by Check that Get cannot see until Commit merges them into datas; a later
        /// Check on the same key overwrites the earlier value.
        /// </summary>
        private Dictionary<string, object> pool = new Dictionary<string, object>();

        /// <summary>必要性のあるkeyを保存する</summary>
        public List<Key> required = new List<Key>();

        private List<UserPresent> presents;
        /// <summary>
        /// Item lists copied in by LoadFromUserCaches; the item badge properties report false while
        /// a list is null or empty.
        /// </summary>
        private List<OwnedFashionItem> avatarItems;
        private List<OwnedInteriorItem> interiorItems;
        private List<OwnedGardenItem> gardenItems;
        private List<OwnedCommodity> commodity;
        /// <summary>
        /// Latest notification flags, null until LoadNewNotification succeeds; while it is null the
        /// notification-backed getters fall back to false after their required check, and their
        /// setters do nothing.
        /// </summary>
        public NewNotificationResponse newNotification;

        /// <summary>ロード中のオブジェクト</summary>
        private GameObject loader = null;

        #region Public Functions

        /// <summary>cacheからロードする</summary>
        public void LoadFromUserCaches()
        {
            // The time request is subscribed to here and may complete later, retrying on failure,
            // so datas can still be null after this method returns while the item lists below are
            // already set; IsInit checks both.
            InnerLoadFromUserCaches();

            avatarItems = UserDataManager.Instance.GetFashionItem(false);
            interiorItems = UserDataManager.Instance.GetInteriorItem();
            gardenItems = UserDataManager.Instance.GetGardenItem();
            commodity = OwnedItemManager.Instance.GetOwnedCommodity(false);
        }

        /// <summary>通知情報をロードする</summary>
        public void LoadNewNotification(Action onComplete)
        {
            // loader doubles as an in-flight marker: the first caller creates it and sends the
            // request, while callers arriving before it is destroyed wait in
            // InnerLoadNewNotification. Unity's overloaded == makes a destroyed loader compare
            // equal to null, so the field never has to be reset.
            if (loader == null)
            {
                loader = new GameObject("Load:NewNotification");
                var dao = new NewNotificationDao();
                // AddTo(loader) ties the subscription to the loader object, so destroying loader
                // after a callback also disposes the subscription.
                dao.RequestAsObservable().Subscribe(a =>
                {
                    newNotification = a;
                    if (onComplete != null)
                    {
                        onComplete();
                    }
                    if (loader != null)
                    {
                        Destroy(loader);
                    }
                }, error =>
                {
                    // On failure the callback still runs so callers are not left waiting, and
                    // newNotification keeps its previous value, which may be null.
                    if (onComplete != null)
                    {
                        onComplete();
                    }
                    if (loader != null)
                    {
                        Destroy(loader);
                    }
                }).AddTo(loader);
            }
            else
            {
                // A request is already in flight, so this caller waits for it rather than sending
                // a second one.
                StartCoroutine(InnerLoadNewNotification(onComplete));
            }
        }

        /// <summary>
        /// Polls once per frame until loader has been destroyed, then runs onComplete; the callback
        /// only runs if the marker object go still exists at that point, and go is destroyed
        /// afterwards.
        /// </summary>
        System.Collections.IEnumerator InnerLoadNewNotification(Action onComplete)
        {
            var go = new GameObject("Wait:NewNotification");

            yield return new WaitWhile(() => loader != null);

            if (go != null)
            {
                if (onComplete != null)
                {
                    onComplete();
                }
                Destroy(go);
            }
        }

        /// <summary>
        /// Loads stored times into datas. On error it schedules itself again after one second and
        /// repeats until a request succeeds; each timer is tied to this component's gameObject, so
        /// retries stop if that object is destroyed.
        /// </summary>
        private void InnerLoadFromUserCaches()
        {
            var dao = new BrowsStatusGetDao();
            dao.RequestAsObservable().Subscribe(a =>
            {
                datas = a;
            }, error =>
            {
                Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe(_ => InnerLoadFromUserCaches()).AddTo(gameObject);
            });
        }

        /// <summary>初期化済みか</summary>
        public bool IsInit()
        {
            // Only avatarItems and datas are checked; the other item lists are assigned together
            // with avatarItems in LoadFromUserCaches.
            return avatarItems != null && datas != null;
        }

        /// <summary>通知情報取得済みか</summary>
        public bool IsLoadNewNotification()
        {
            return newNotification != null;
        }

        /// <summary>保存された日時を取得</summary>
        public DateTime Get(Key key)
        {
            // Before times are loaded, MaxValue puts every item's obtained time before the stored
            // time, so the item badges stay off.
            if (datas == null)
            {
                return DateTime.MaxValue;
            }
            var _key = key.ToString().ToLower();
            // A key seen for the first time is stamped with the current local time, written
            // straight into datas, so items obtained before this first query count as seen and
            // only later ones light the badge.
            if (!datas.ContainsKey(_key))
            {
                datas[_key] = DateTime.Now;
            }
            // A value can be a string or a DateTime, so each one goes through ToString and
            // DateTime.Parse; a value that does not parse makes this call throw.
            return DateTime.Parse(datas[_key].ToString());
        }

        /// <summary>日時を記録</summary>
        public void Check(Key key)
        {
            var _key = key.ToString().ToLower();
            // Both DateTimeManager callbacks write to pool rather than datas, so Get keeps
            // returning the old time until Commit; if the time lookup fails, local time is used
            // instead.
            DateTimeManager.Instance.GetTime(a =>
            {
                pool[_key] = a;
            }, error =>
            {
                pool[_key] = DateTime.Now;
            });

            // Removing the key here stops the required override from forcing this badge on once
            // the category has been viewed.
            required.Remove(key);

            var dao = new BrowsStatusUpdateDao();
            // Only completion is logged, and the subscription is disposed together with this
            // component's gameObject.
            dao.RequestAsObservable(_key).Subscribe(_ =>
            {
                UnityEngine.Debug.Log("BrowsStatusUpdateDao completed");
            }).AddTo(gameObject);
        }

        /// <summary>記録</summary>
        public void Commit()
        {
            // While times are not loaded, Commit returns early and leaves pool intact, so the
            // recorded checks are kept for a later Commit.
            if (datas == null)
            {
                return;
            }
            foreach (var a in pool)
            {
                datas[a.Key] = a.Value;
            }
            // Clearing after the merge means each recorded check is applied once.
            pool.Clear();
        }

        /// <summary>必要性あり</summary>
        public void SetRequired(Key key)
        {
            // A key is stored at most once, so a single RemoveRequired call clears it however many
            // times it was set.
            if (!required.Contains(key))
            {
                required.Add(key);
            }

            switch (key)
            {
                case Key.Present:
                    // For Present, the left menu badge is updated at once if a LeftMenu exists in
                    // the scene; other keys only change the list and take effect through the
                    // status getters.
                    var leftMenu = FindObjectOfType<LeftMenu>();
                    if (leftMenu != null)
                    {
                        leftMenu.btnPresent.ShowNotice = true;
                        leftMenu.StartUpdatePresentSpecialNotice(true);
                    }
                    break;
            }
        }

        /// <summary>必要性なし</summary>
        public void RemoveRequired(Key key)
        {
            if (required.Contains(key))
            {
                required.Remove(key);
            }

            switch (key)
            {
                case Key.Present:
                    var leftMenu = FindObjectOfType<LeftMenu>();
                    if (leftMenu != null)
                    {
                        // After removal the badge falls back to MenuPresentStatus, which now
                        // depends on newNotification.present alone.
                        leftMenu.btnPresent.ShowNotice = MenuPresentStatus;
                        leftMenu.StartUpdatePresentSpecialNotice(true);
                    }
                    break;
            }
        }

        public bool IsRequired(Key key)
        {
            return required.Contains(key);
        }

        /// <summary>Presentアイコン通知状態</summary>
        public bool MenuPresentStatus
        {
            get
            {
                // A required key wins over server data, so this badge can be forced on even before
                // notifications load.
                if (IsRequired(Key.Present))
                {
                    return true;
                }

                if (newNotification == null)
                {
                    return false;
                }

                return newNotification.present;
            }
            set
            {
                if (newNotification != null)
                {
                    newNotification.present = value;
                }
            }
        }

        /// <summary>ベルアイコン通知状態</summary>
        public bool MenuBellStatus { get { return MenuFriendStatus || MenuAnnouncementStatus || MenuProfileStatus; } }

        /// <summary>アイテムアイコン通知状態</summary>
        public bool MenuItemStatus { get { return AvatarStatus || InteriorStatus || GardenItemStatus; } }

        /// <summary>ともだちアイコン通知状態</summary>
        public bool MenuFriendStatus { get { return FriendStatus || FriendReceivedStatus || FriendActivitiesStatus; } }

        /// <summary>スタンプアイコン通知状態</summary>
        public bool MenuStampStatus
        {
            get
            {
                if (newNotification == null)
                {
                    return false;
                }

                return newNotification.stamp;
            }
            set
            {
                if (newNotification != null)
                {
                    newNotification.stamp = value;
                }
            }
        }

        /// <summary>おしらせアイコン通知状態</summary>
        public bool MenuAnnouncementStatus
        {
            get
            {
                if (newNotification == null)
                {
                    return false;
                }

                return newNotification.news;
            }
            set
            {
                if (newNotification != null)
                {
                    newNotification.news = value;
                }
            }
        }

        /// <summary>マイプロフィールアイコン通知状態</summary>
        public bool MenuProfileStatus { get { return CoordinateAlbumStatus; } }

        #region アイテムアイコン

        /// <summary>槌通知状態</summary>
        public bool AvatarStatus
        {
            get
            {
                if (IsRequired(Key.AvatarItem))
                {
                    return true;
                }

                if (avatarItems == null || avatarItems.Count == 0)
                {
                    return false;
                }

                // True when at least one item was obtained at or after the stored time. For
                // example, with a stored 10:00, items obtained at 9:00 and at 10:00 give true,
                // because 10:00 < 10:00 is false. The Get call may also store the current time for
                // a key seen for the first time.
                var dt = Get(Key.AvatarItem);
                return !avatarItems.TrueForAll(a => a.GetObtainedAt() < dt);
            }
        }

        /// <summary>カーテン通知状態</summary>
        public bool InteriorStatus
        {
            get
            {
                if (IsRequired(Key.InteriorItem))
                {
                    return true;
                }

                if (interiorItems == null || interiorItems.Count == 0)
                {
                    return false;
                }
                var dt = Get(Key.InteriorItem);
                // Same rule as AvatarStatus, using the InteriorItem key for both the required
                // check and the stored time.
                return !interiorItems.TrueForAll(a => a.GetObtainedAt() < dt);
            }
        }

        /// <summary>ガーデニング通知状態</summary>
        public bool GardenItemStatus
        {
            get
            {
                if (IsRequired(Key.GardenIten))
                {
                    return true;
                }

                if (gardenItems == null || gardenItems.Count == 0)
                {
                    return false;
                }
                var dt = Get(Key.GardenIten);
                // Same rule as AvatarStatus; the GardenIten key is used for both the required
                // check and the stored time, so the two stay matched.
                return !gardenItems.TrueForAll(a => a.GetObtainedAt() < dt);
            }
        }

        /// <summary>増築通知状態</summary>
        public bool CommodityItemStatus
        {
            get
            {
                if (IsRequired(Key.CommodityItem))
                {
                    return true;
                }

                if (commodity == null || commodity.Count == 0)
                {
                    return false;
                }
                var dt = Get(Key.CommodityItem);
                // Same rule as AvatarStatus, applied to the commodity list under the CommodityItem
                // key.
                return !commodity.TrueForAll(a => a.GetObtainedAt() < dt);
            }
        }

        #endregion

        #region ともだちアイコン

        /// <summary>ともだち招待状態</summary>
        public bool FriendStatus
        {
            get
            {
                if (IsRequired(Key.Friend))
                {
                    return true;
                }

                if (newNotification == null)
                {
                    return false;
                }

                // This flag and the two friend flags below can also be forced on through the
                // required list, while the stamp, news, greeting, watering and album flags cannot.
                return newNotification.friendStatus;
            }
            set
            {
                if (newNotification != null)
                {
                    newNotification.friendStatus = value;
                }
            }
        }

        /// <summary>選択処理が必要なともだちおしらせ状態</summary>
        public bool FriendReceivedStatus
        {
            get
            {
                if (IsRequired(Key.FriendReceived))
                {
                    return true;
                }

                if (newNotification == null)
                {
                    return false;
                }

                return newNotification.friendReceiveStatus;
            }
            set
            {
                if (newNotification != null)
                {
                    newNotification.friendReceiveStatus = value;
                }
            }
        }

        /// <summary>最近のともだちアクティビティ状態</summary>
        public bool FriendActivitiesStatus
        {
            get
            {
                if (IsRequired(Key.FriendActivities))
                {
                    return true;
                }

                if (newNotification == null)
                {
                    return false;
                }

                return newNotification.friendActivityStatus;
            }
            set
            {
                if (newNotification != null)
                {
                    newNotification.friendActivityStatus = value;
                }
            }
        }

        #endregion

        #region ともだちアクティビティ

        /// <summary>あいさつ状態</summary>
        public bool GreetingActivityStatus
        {
            get
            {
                if (newNotification == null)
                {
                    return false;
                }

                // The greeting flag is kept in the notification's room field, and the watering
                // flag below in its garden field.
                return newNotification.room;
            }
            set
            {
                if (newNotification != null)
                {
                    newNotification.room = value;
                }
            }
        }

        /// <summary>水やり状態</summary>
        public bool WateringActivityStatus
        {
            get
            {
                if (newNotification == null)
                {
                    return false;
                }

                return newNotification.garden;
            }
            set
            {
                if (newNotification != null)
                {
                    newNotification.garden = value;
                }
            }
        }

        #endregion

        #region マイプロフィール

        /// <summary>アバターデータの保存状態</summary>
        public bool CoordinateAlbumStatus
        {
            get
            {
                if (newNotification == null)
                {
                    return false;
                }

                // This album flag alone drives MenuProfileStatus, and through it MenuBellStatus.
                return newNotification.outfitAlbum;
            }
            set
            {
                if (newNotification != null)
                {
                    newNotification.outfitAlbum = value;
                }
            }
        }

        #endregion
        #endregion
    }
}
