using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using Selririx.Framework;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Brains;
using Selririx.Pocoran.Models;

using DG.Tweening;
using UniRx;
using UniRx.Triggers;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Selririx.Pocoran.Controllers.Common
{
    public class LeftMenu : UIMonoBehaviour
    {
        public const float ShowMessagePosition = -66.0f;

        private const float MessageSpeed = 270.0f;

        public UINoticeButton btnQuest = null;
        public UINoticeButton btnFriend = null;
        public UINoticeButton btnPresent = null;
        public RectTransform objButtons = null;
        public CanvasGroup objMessage = null;
        public Text txtMessage = null;
        public RectTransform othersContainer = null;
        public UICommonButton btnStory = null;
        public SingleBannerController[] banners = null;
        public FeedbackButton btnFeedBack = null;
        public ExtendAnimation presentExtendAnimation = null;

        public float MessageForceDisplayHideTime = 3.0f;

        public MenuMessageMode MessageMode
        {
            get
            {
                return this.messageMode;
            }
            set
            {
                this.messageMode = value;
                if (this.messageMode == MenuMessageMode.ForceDisplay || this.messageMode == MenuMessageMode.AlwaysDisplay)
                {
                    this.objMessage.transform.SetParent(Menu.Instance.container.transform);
                }
                else
                {
                    this.objMessage.transform.SetParent(this.transform);
                }
                Menu.Instance.UpdatePosition();
            }
        }

        bool isPresentListUpdated = false;

        private List<BannerModel> questBanners;

        void Awake()
        {
            DOTween.Init(false, true, LogBehaviour.ErrorsOnly);
            messageAlpha.DistinctUntilChanged().Subscribe(
                (a) =>
                {
                    if (a >= 0.5f)
                    {
                        this.objButtons.DOKill();
                        this.objMessage.DOKill();
                        this.objMessage.DOFade(a, 0.5f);
                        this.objButtons.DOLocalMoveY(ShowMessagePosition, 0.5f);
                    }
                    else
                    {
                        this.objButtons.DOKill();
                        this.objMessage.DOKill();
                        this.objMessage.DOFade(a, 0.5f);
                        this.objButtons.DOLocalMoveY(0.0f, 0.5f);
                    }
                }).AddTo(objButtons);

            foreach (var banner in banners)
            {
                banner.Hide();
            }
            this.btnFeedBack.gameObject.SetActive(GlobalSettings.IsBeta);
        }
        public void Init(Action onTouchedAction, Action onPopupClosedAction, Func<bool> onClickedTerm)
        {
            if (this.gameObject.activeSelf == false)
            {
                return;
            }

            this.btnQuest.SetAction((btn) =>
            {
                onTouchedAction();
                QuestManager.Instance.ShowQuestScenePopup(onPopupClosedAction);
            }, onClickedTerm);

            this.btnFriend.SetAction((btn) =>
            {
                onTouchedAction();
                FriendListPopupController.ShowPopup(() =>
                {
                    if (onPopupClosedAction != null)
                    {
                        onPopupClosedAction();
                    }
                }).SetInvitationPageDefault(null);
            }, onClickedTerm);

            this.btnPresent.SetAction((btn) =>
            {
                onTouchedAction();
                this.ShowPresentPopup(onPopupClosedAction);
            }, onClickedTerm);

            foreach (var a in this.banners)
            {
                a.SetAction(onTouchedAction, onPopupClosedAction, onClickedTerm);
            }
            if (this.btnStory != null)
            {
                this.btnStory.SetAction((btn) =>
                {
                    onTouchedAction();
                    TutorialStoryManager.Instance.ShowNormalStoryMessage(onPopupClosedAction,
                        (error) =>
                        {
                            if (onPopupClosedAction != null)
                            {
                                onPopupClosedAction();
                            }
                        }, false);
                }, onClickedTerm);
            }
            this.btnFeedBack.Init(onClickedTerm);

            this.RefreshNotice();
            this.SetBanners();
            this.GetFriendsMessage();
            this.DeleteFriendSqliteDb();
        }

        public void RefreshNotice()
        {
            StartCoroutine(this.InnerSetNotice());
        }

        IEnumerator InnerSetNotice()
        {
            var isCompleted = false;
            Selririx.Pocoran.Manager.BrowsStatusManager.Instance.LoadNewNotification(()=>{
                isCompleted = true;
            });

            yield return new WaitUntil(() => isCompleted);

            this.btnPresent.ShowNotice = Selririx.Pocoran.Manager.BrowsStatusManager.Instance.MenuPresentStatus;
            StartUpdatePresentSpecialNotice();
        }

        void UpdatePresentSpecialNotice(List<UserPresent> presents)
        {
            if (presents == null || !btnPresent.ShowNotice)
            {
                btnPresent.ShowSpecialNotice = false;
                return;
            }

            var isShowSpecialNotice = false;
            var itr = presents.GetEnumerator();
            DateTime baseTime = DateTimeManager.Instance.SafeGetManagedTime();
            while (itr.MoveNext())
            {
                UserPresent current = itr.Current;
                if (!current.IsItem()) continue;
                if (current.GetMasterData().GetItemKind() != ItemModel.ItemKind.Ticket) continue;
                if (!current.ExpiredAt.HasValue || current.ExpiredAt.Value <= baseTime) continue;

                if ((current.ExpiredAt.Value - baseTime).TotalDays <= 3.0)
                {
                    isShowSpecialNotice = true;
                    break;
                }
            }

            if (!isShowSpecialNotice)
            {
                btnPresent.ShowSpecialNotice = false;
                return;
            }

            if (btnPresent.ShowSpecialNotice)
            {
                return;
            }
            
            var waitFrames = 0;
            CoroutineCommon.WaitForCondition(() =>
            {
                if (waitFrames == 0)
                {
                    var tipsController = PreloadManagerRoot.Instance.tipsManager;
                    if (tipsController.isActiveAndEnabled)
                    {
                        return false;
                    }
                }

                return (++waitFrames) >= 3;
            },
            () =>
            {
                if (this.gameObject != null && btnPresent != null)
                {
                    btnPresent.ShowSpecialNotice = btnPresent.ShowNotice;
                }
            });
            
            return;
        }

        private UserPresentDao userPresentDao = null;
        public void StartUpdatePresentSpecialNotice(bool isUseCachedPresentList = true)
        {
            if (this.userPresentDao != null)
            {
                return;
            }
            
            if (btnPresent.ShowNotice == false)
            {
                btnPresent.ShowSpecialNotice = false;
                return;
            }

            var currentScene = Pocoran.Managers.SceneManager.Instance.currentScene;
            if (currentScene == null ||
                currentScene.SceneName != Pocoran.Managers.SceneManager.SceneName.Room.ToString())
            {
                btnPresent.ShowSpecialNotice = false;
                return;
            }

            List<UserPresent> presents = null;

            if (this.isPresentListUpdated)
            {
                if (isUseCachedPresentList &&
                    Pocoran.Managers.UserDataManager.Instance.IsInit() &&
                    !Pocoran.Manager.PresentManager.Instance.IsNeedUpdate)
                {
                    presents = Pocoran.Managers.UserDataManager.Instance.GetPresent();
                }
            }

            if (presents.IsNullOrEmpty() == false)
            {
                UpdatePresentSpecialNotice(presents);
            }
            else
            {
                this.userPresentDao = new UserPresentDao();
                this.userPresentDao.Download((presents_) =>
                {
                    presents = presents_.ToList();

                    if (Pocoran.Managers.UserDataManager.Instance.IsInit())
                    {
                        Pocoran.Managers.UserDataManager.Instance.GetPresent().Clear();
                        Pocoran.Managers.UserDataManager.Instance.GetPresent().AddRange(presents);

                        var isNotice = !presents.IsNullOrEmpty();
                        Selririx.Pocoran.Manager.BrowsStatusManager.Instance.MenuPresentStatus = isNotice;
                        this.btnPresent.ShowNotice = isNotice;
                        Pocoran.Manager.PresentManager.Instance.IsNeedUpdate = false;
                    }

                    UpdatePresentSpecialNotice(presents);
                    this.isPresentListUpdated = true;
                    this.userPresentDao = null;

                }, (error) =>
                {
                    Debug.LogError("cannot download PresentData...");
                    Debug.LogError(error);

                    UpdatePresentSpecialNotice(null);
                    this.userPresentDao = null;
                });
            }
        }

        private MenuMessageMode messageMode;

        private ReactiveProperty<float> messageAlpha = new ReactiveProperty<float>(0.0f);

        private GameObject messenger;

        private void SetBanners()
        {
            StartCoroutine(this.InnerSetBanners());
        }

        IEnumerator InnerSetBanners()
        {
            this.banners[0].Connect();
            yield return new WaitUntil(() => this.banners[0].isApiLoadComplete);

            var infos = this.banners[0].infos;
            for (var i = 0; i < this.banners.Length; ++i)
            {
                if (i < infos.Count)
                {
                    this.banners[i].SetInfos(infos);
                    this.banners[i].Show();
                    CreateCoordeSnapMenu(this.banners[i]);
                }
                else
                {
                    this.banners[i].Hide();
                }
            }
        }

        private void CreateCoordeSnapMenu(SingleBannerController banner)
        {
            if (CoordeSnapMenu.Instance == null)
            {
                // banner内データにスナップ起動スキーマが存在するか
                var maxNum = banner.infos.Count;
                for (var i = 0; i < maxNum; ++i)
                {
                    if (banner.infos[i].actionUrl.StartsWith("colome://coordinate-snap/"))
                    {
                        CoordeSnapMenu.Create(transform, banner.transform);
                        break;
                    }
                }
            }
        }

        private void GetFriendsMessage()
        {
            var scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
            if (scene == Pocoran.Managers.SceneManager.SceneName.Room.ToString() || scene == Pocoran.Managers.SceneManager.SceneName.Garden.ToString())
            {
                StartCoroutine(this.InnerGetFriendsMessage());
            }
        }

        IEnumerator InnerGetFriendsMessage()
        {
            yield return new WaitUntil(() =>
            {
                return Pocoran.Brains.Support.CheckDataManagersInit();
            });

            var obj = new GameObject();
            var dao = new FriendsMessageDao();
            dao.Download((info) =>
            {
                if (obj != null)
                {
                    UnityEngine.Object.Destroy(obj);

                    if (info != null && info.messages != null && info.messages.Count > 0)
                    {
                        this.SetText(info.messages);
                    }
                }
            });
        }

        public void SetText(List<string> messages)
        {
            this.SetText(messages.ToArray());
        }

        public void SetText(params string[] messages)
        {
            var text = string.Empty;
            foreach (var message in messages)
            {
                text += message + "\t\t\t\t\t";
            }
            this.SetText(text);
        }

        public void SetText(string text)
        {
            if (Menu.Instance.IsShow || messageMode == MenuMessageMode.ForceDisplay)
            {
                StartCoroutine(this.InnerSetText(text));
            }
        }

        IEnumerator InnerSetText(string text)
        {
            yield return new WaitUntil(() =>
            {
                return Pocoran.Manager.IdleTaskManager.Instance.GetFsm() != null &&
                       Pocoran.Manager.IdleTaskManager.Instance.GetFsm().IsIdle();
            });

            var position = txtMessage.rectTransform.anchoredPosition;
            position.x = 0.0f;
            txtMessage.rectTransform.anchoredPosition = position;
            txtMessage.text = text;

            if (Menu.Instance.IsShow || messageMode == MenuMessageMode.ForceDisplay)
            {
                messageAlpha.SetValueAndForceNotify(1.0f);
            }

            if (messenger != null)
            {
                Destroy(messenger);
            }

            messenger = new GameObject("Message:");
            messenger.UpdateAsObservable().Subscribe((_) =>
            {
                var nowPosition = txtMessage.rectTransform.anchoredPosition;
                if (MessageMode == MenuMessageMode.ForceDisplay)
                {
                    var stopPosition = -(1080 - txtMessage.fontSize);
                    if (nowPosition.x > stopPosition)
                    {
                        nowPosition.x -= MessageSpeed * Time.deltaTime;
                        if (nowPosition.x <= stopPosition)
                        {
                            nowPosition.x = stopPosition;
                            this.Wait(MessageForceDisplayHideTime, () =>
                            {
                                messageAlpha.SetValueAndForceNotify(0.0f);
                                Destroy(messenger);
                            });
                        }
                        txtMessage.rectTransform.anchoredPosition = nowPosition;
                    }
                }
                else
                {
                    if (Mathf.Abs(nowPosition.x) > txtMessage.rectTransform.sizeDelta.x + 1080)
                    {
                        if (MessageMode == MenuMessageMode.AlwaysDisplay)
                        {
                            position.x = 0.0f;
                            txtMessage.rectTransform.anchoredPosition = position;
                        }
                        else
                        {
                            messageAlpha.SetValueAndForceNotify(0.0f);
                            Destroy(messenger);
                        }
                    }
                    else
                    {
                        nowPosition.x -= MessageSpeed * Time.deltaTime;
                        txtMessage.rectTransform.anchoredPosition = nowPosition;
                    }
                }
            }).AddTo(messenger);
        }

        /// <summary>
        /// 通知を隠す
        /// </summary>
        public void HideMessage()
        {
            if (messageMode == MenuMessageMode.ForceDisplay || messageMode == MenuMessageMode.AlwaysDisplay)
            {
                return;
            }

            MessageMode = MenuMessageMode.Default;
            if (messenger != null)
            {
                messageAlpha.SetValueAndForceNotify(0.0f);
                Destroy(messenger);
            }
        }

        public void AddContainer(GameObject target)
        {
            StartCoroutine(this.InnerAddContainer(target));
        }

        IEnumerator InnerAddContainer(GameObject target)
        {
            yield return null;
            yield return null;

            target.transform.SetParent(this.othersContainer);
            target.transform.localScale = Vector2.one;
        }

        public void AddPresentEffect(long itemId)
        {
            if (this.presentExtendAnimation != null)
            {
                this.presentExtendAnimation.Play();
            }

            btnPresent.ShowNotice = true;
            if (0 < itemId)
            {
                var kind = ServerMasterManager.Instance.GetItemKind(itemId);
                if (kind == ItemModel.ItemKind.Ticket)
                {
                    StartUpdatePresentSpecialNotice(false);
                }
            }
        }

        void ShowPresentPopup(Action onClosedAction)
        {
            PresentPopupManager.Instance.ShowPresentPopup(onClosedAction);
        }

        private void DeleteFriendSqliteDb()
        {
            Debug.LogWarning("FriendDataRefresh ------------------------------------------------------");
            LocalCache.DeleteLocalSaveFileOfCache("UserSearchResult.db", null, null);
            LocalCache.DeleteLocalSaveFileOfCache("FriendPageGroup.db", null, null);
            LocalCache.DeleteLocalSaveFileOfCache("UserSearchResponse.db", null, null);
            LocalCache.DeleteLocalSaveFileOfCache("ProfileWithThumbnail.db", null, null);
            LocalCache.DeleteLocalSaveFileOfCache("ProfileWithThumbnailForApprov.db", null, null);
            LocalCache.DeleteLocalSaveFileOfCache("OtherUserInformationForSqlite.db", null, null);
            LocalCache.DeleteLocalSaveFileOfCache("UserTrophy.db", null, null);

            // フレンドリクエスト
            FriendRequestDao friendRequestDao = new FriendRequestDao();
            friendRequestDao.GetFriendRequestList(
            (userProfiles) =>
            {
                this.ResponseDataToSqlite(userProfiles, "request");
            },
            (ex) =>
            {
            });

            // おすすめユーザ
            RecommendUserDao recommendUserDao = new RecommendUserDao();
            recommendUserDao.Download(
            (results) =>
            {
                this.ResponseDataToSqliteRecommend(results);
            },
            (ex) =>
            {
            });
        }

        private void ResponseDataToSqlite(ProfileWithThumbnail[] response, string kind)
        {
            var maxNum = response.Length;
            var profileWithThumbnailsSqlites = new List<ProfileWithThumbnail>();
            var userProfileForFriendSqliteOnRequest = new List<UserProfileForFriendSqliteOnRequest>();
            var thumbs = new List<UserAvatarTextureSqliteForThumbOnRequest>();
            var maskedThumbs = new List<UserAvatarTextureSqliteForMaskedThumbOnRequest>();

            for (int i = 0; i < maxNum; ++i)
            {
                response[i].userAccountId = response[i].profile.userAccountId;
                if (response[i].thumb != null)
                {
                    response[i].thumb.userAccountId = response[i].profile.userAccountId;
                }
                if (response[i].maskedThumb != null)
                {
                    response[i].maskedThumb.userAccountId = response[i].profile.userAccountId;
                }
                response[i].kind = kind;
                profileWithThumbnailsSqlites.Add(response[i]);
                userProfileForFriendSqliteOnRequest.Add(response[i].profile);
                if (response[i].thumb != null)
                {
                    thumbs.Add(response[i].thumb);
                }
                if (response[i].maskedThumb != null)
                {
                    maskedThumbs.Add(response[i].maskedThumb);
                }
            }

            Rdb rdb = Rdb.Instance;
            rdb.RegistrationDataAtLocalDB(profileWithThumbnailsSqlites.ToArray(), false);
            rdb.RegistrationDataAtLocalDB(userProfileForFriendSqliteOnRequest.ToArray(), false);
            rdb.RegistrationDataAtLocalDB(thumbs.ToArray(), false);
            rdb.RegistrationDataAtLocalDB(maskedThumbs.ToArray(), false);
        }

        private void ResponseDataToSqliteRecommend(UserSearchResult[] searchResponse)
        {
            var maxNum = searchResponse.Length;
            var userSearchResults = new List<UserSearchResult>();
            var userProfileForFirendRecommendSqlites = new List<UserProfileForFriendRecommendSqlite>();
            var thumbs = new List<UserAvatarTextureSqliteForThumb>();
            var maskedThumbs = new List<UserAvatarTextureSqliteForMaskedThumb>();

            for (int i = 0; i < maxNum; ++i)
            {
                searchResponse[i].userAccountId = searchResponse[i].userProfile.userAccountId;
                if (searchResponse[i].thumb != null)
                {
                    searchResponse[i].thumb.userAccountId = searchResponse[i].userProfile.userAccountId;
                }
                if (searchResponse[i].maskedThumb != null)
                {
                    searchResponse[i].maskedThumb.userAccountId = searchResponse[i].userProfile.userAccountId;
                }
                userSearchResults.Add(searchResponse[i]);
                userProfileForFirendRecommendSqlites.Add(searchResponse[i].userProfile);
                if (searchResponse[i].thumb != null)
                {
                    thumbs.Add(searchResponse[i].thumb);
                }
                if (searchResponse[i].maskedThumb != null)
                {
                    maskedThumbs.Add(searchResponse[i].maskedThumb);
                }
            }

            Rdb rdb = Rdb.Instance;
            rdb.RegistrationDataAtLocalDB(userSearchResults.ToArray(), false);
            rdb.RegistrationDataAtLocalDB(userProfileForFirendRecommendSqlites.ToArray(), false);
            rdb.RegistrationDataAtLocalDB(thumbs.ToArray(), false);
            rdb.RegistrationDataAtLocalDB(maskedThumbs.ToArray(), false);
        }
    }

    public class LevelUp : MonoBehaviour
    {
        public ImageSelector[] imgNumbers = null;

        public Pocoran.Managers.SoundManager levelUpSound = null;

        public void Init(long level)
        {
            if (levelUpSound != null)
            {
                var sound = Instantiate(levelUpSound) as Pocoran.Managers.SoundManager;
                sound.Play();
                sound.DestroyOnFinish();
            }

            // Level Up Event
            if (level == 5)
            {
                try
                {
                    string eventToken = "ADJUST_EVENT_TOKEN_LEVEL5";
                    #if UNITY_ANDROID
                    #elif UNITY_IOS
                    eventToken = "ADJUST_EVENT_TOKEN_LEVEL5_IOS";
                    #endif
                    Debug.Log("[Adjust] Level5:" + eventToken);
                    var Level5 = new com.adjust.sdk.AdjustEvent(eventToken);
                    com.adjust.sdk.Adjust.trackEvent(Level5);
                }
                catch (Exception e)
                {
                    Debug.LogWarning(e);
                }
            }
            else if (level == 10)
            {
                try
                {
                    string eventToken = "ADJUST_EVENT_TOKEN_LEVEL10";
                    #if UNITY_ANDROID
                    #elif UNITY_IOS
                    eventToken = "ADJUST_EVENT_TOKEN_LEVEL10_IOS";
                    #endif
                    Debug.Log("[Adjust] Level10:" + eventToken);
                    var Level10 = new com.adjust.sdk.AdjustEvent(eventToken);
                    com.adjust.sdk.Adjust.trackEvent(Level10);
                }
                catch (Exception e)
                {
                    Debug.LogWarning(e);
                }
            }
            else if (level == 15)
            {
                try
                {
                    string eventToken = "ADJUST_EVENT_TOKEN_LEVEL15";
                    #if UNITY_ANDROID
                    #elif UNITY_IOS
                    eventToken = "ADJUST_EVENT_TOKEN_LEVEL15_IOS";
                    #endif
                    Debug.Log("[Adjust] Level15:" + eventToken);
                    var Level15 = new com.adjust.sdk.AdjustEvent(eventToken);
                    com.adjust.sdk.Adjust.trackEvent(Level15);
                }
                catch (Exception e)
                {
                    Debug.LogWarning(e);
                }
            }
            else if (level == 20)
            {
                try
                {
                    string eventToken = "ADJUST_EVENT_TOKEN_LEVEL20";
                    #if UNITY_ANDROID
                    #elif UNITY_IOS
                    eventToken = "ADJUST_EVENT_TOKEN_LEVEL20_IOS";
                    #endif
                    Debug.Log("[Adjust] Level20:" + eventToken);
                    var Level20 = new com.adjust.sdk.AdjustEvent(eventToken);
                    com.adjust.sdk.Adjust.trackEvent(Level20);
                }
                catch (Exception e)
                {
                    Debug.LogWarning(e);
                }
            }
            
            var numbers = level.ToString("D3").ToCharArray();
            for (var i = 0; i < numbers.Length; ++i)
            {
                var number = Int32.Parse(numbers[i].ToString());
                imgNumbers[i].Set(number, true);

                //レベルが100以上だったら文字位置移動
                if (level >= 100)
                {
                    var position = imgNumbers[i].transform.localPosition;
                    var x = position.x + 35.5f;
                    imgNumbers[i].transform.localPosition = new Vector3(x, position.y, 0);
                    
                    // CanvasGroup.findic不都合対応: 初期値を0でプレハブ生成されるため、表示がおかしくなるので個別で初期値を入れる対応
                    var canvasGroup = imgNumbers[i].GetComponent<CanvasGroup>();
                    if (canvasGroup != null)
                    {
                        canvasGroup.alpha = 1;
                    }
                }
            }
        }
    }
    
    public class LevelUpNewItem : UIMonoBehaviour
    {
        public ItemModel info = null;

        public UIImageItem image = null;
        public Text name = null;

        public void SetInfo(ShopItem item)
        {
            this.info = item.GetItemModel();
            this.name.text = this.info.GetItemName();
            this.image.LoadDispFromItemMaster(this.info);
        }
    }
}
