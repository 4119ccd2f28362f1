/*
 * Builds the gift screens' UI: three gift popups, a received-gift popup, two reusable child views
 * that show a friend and an item, and a scrolling friend list that loads page by page. The popups
 * follow one pattern. The static ShowPopup reuses an instance already in the scene or loads the
 * prefab from Resources, registers it with PopupManager and stores a close callback. The caller
 * then calls SetInfo, which fills the child views and opens the popup. GiftFriendScroller fetches
 * gift users from GiftUsersDao one page at a time as the user scrolls. It starts over whenever the
 * search keyword or sort order changes, and a shared processing id makes older load coroutines
 * stop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Model.Gift;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
namespace Selririx.Pocoran.Controller.Gift {
    /// <summary>
    /// Confirmation popup that shows the item about to be sent, the receiving friend and a message;
    /// it must be obtained through ShowPopup and then filled with one of the SetInfo overloads.
    /// </summary>
    public class GiftConfirmPopup : BasePopup {
        public const string Prefab = "Prefabs/Popup/GiftConfirmPopup";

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

        private System.Action onCloseAction;

        /// <summary>
        /// Creates the child views before any SetInfo call can reach them; SetParent with
        /// worldPositionStays false makes each view take its local layout from the node it is
        /// placed under.
        /// </summary>
        private void Awake() {
            this.gifttItemView = UnityEngine.Object.Instantiate<GiftItemView>(this.giftItemViewPrefab);
            this.gifttItemView.transform.SetParent(this.itemViewNode.transform, false);
            this.giftFriendView = UnityEngine.Object.Instantiate<GiftFriendView>(this.giftFriendViewPrefab);
            this.giftFriendView.transform.SetParent(this.friendViewNode.transform, false);
        }

        /// <summary>
        /// Fills the views first and calls Open last, so the popup opens with its content in place;
        /// clicking the cover runs the callback that was stored when the popup was created.
        /// </summary>
        public void SetInfo(GiftItemModel item, GiftUserModel user, Texture thumbnailTexture, string message) {
            this.gifttItemView.SetModel(item);
            // Both overloads turn the friend thumbnail mask off before setting the user.
            this.giftFriendView.SetThumbnailMaskEnabled(false);
            this.giftFriendView.SetUser(user, thumbnailTexture);
            this.messageText.text = message;
            this.SetCoverClickedAction(onCloseAction);
            this.Open();
        }

        public void SetInfo(GiftItemModel item, OtherUserInformation otherUserInfo, Texture thumbnailTexture, string message) {
            this.gifttItemView.SetModel(item);
            this.giftFriendView.SetThumbnailMaskEnabled(false);
            this.giftFriendView.SetUser(otherUserInfo);
            this.messageText.text = message;
            this.SetCoverClickedAction(onCloseAction);
            this.Open();
        }

        /// <summary>
        /// Uses an instance already in the scene when one exists, and in that case the callback
        /// passed here is not stored; only a newly created popup is attached to PopupManager and
        /// gets onCloseAction.
        /// </summary>
        public static GiftConfirmPopup ShowPopup(System.Action onCloseAction) {
            var popup = UnityEngine.Object.FindObjectOfType<GiftConfirmPopup>();
            if (popup == null) {
                popup = UnityEngine.Object.Instantiate<GiftConfirmPopup>(UnityEngine.Resources.Load<GiftConfirmPopup>(GiftConfirmPopup.Prefab));
                PopupManager.Instance.Attach<GiftConfirmPopup>(popup, null);
                popup.onCloseAction = onCloseAction;
            }
            return popup;
        }
    }

    /// <summary>
    /// Recycling list of friends who can receive a gift; it fills cells from giftUsers, requests
    /// the next server page when the visible rows get near the end, and reports a tapped friend
    /// through OnSelect.
    /// </summary>
    public class GiftFriendScroller : MinimumScroll<FriendThumbnailSimpleController> {
        /// <summary>
        /// Number of rows from the end at which the next page is requested; for example, with 40
        /// users loaded, showing index 33 leaves 40 - 33 = 7 rows, which is below 8, so a load is
        /// requested.
        /// </summary>
        private const int SCROLL_BUFFER = 8;

        private Subject<GiftUserModel> onSelectSubscriber;

        private TextureCache texCache;

        /// <summary>
        /// Set by OnMove when the view nears the end of the list and cleared by InnerLoad once a
        /// page has been added; InnerLoad waits on it before fetching the next page.
        /// </summary>
        private bool isLoadRequested;

        /// <summary>
        /// Set true when a load begins and cleared only by the load that is still current when it
        /// finishes.
        /// </summary>
        private bool isRunning;

        /// <summary>
        /// Raised by every reload; a running InnerLoad compares its own id against this value and
        /// quits once it no longer matches, and the current load resets it to 0 when it completes.
        /// </summary>
        private long currentProcessingId;

        private List<GiftUserModel> giftUsers = new List<GiftUserModel>();

        [SerializeField]
        private NarrowingHeaderController narrowingHeaderPrefab;

        [SerializeField]
        private GameObject narrowingHeaderNode;

        private NarrowingHeaderController narrowingHeader;

        [SerializeField]
        private GameObject narrowingHeaderDropdownNode;

        [SerializeField]
        private Text friendTotalText;

        /// <summary>
        /// An empty keyword means the list is not filtered by name.
        /// </summary>
        private string keyword = string.Empty;

        private string sortOrderString = OrderMethod.relatedAtDesc.ToString();

        public GiftFriendScroller() {
            this.onSelectSubscriber = new Subject<GiftUserModel>();
        }

        public Subject<GiftUserModel> OnSelect {
            get {
                return this.onSelectSubscriber;
            }
        }

        /// <summary>
        /// Ready only after at least one user has been loaded and a cell prefab has been set, on
        /// top of the base checks.
        /// </summary>
        public override bool IsReady {
            get {
                return base.IsReady && this.giftUsers.Count != 0 && this.cellPrefab != null;
            }
        }

        /// <summary>
        /// Builds the narrowing header, passes no filters to its sort control, offers every
        /// OrderMethod value as a sort option, and connects its keyword and order callbacks to
        /// reloads.
        /// </summary>
        public void Start() {
            this.narrowingHeader = UnityEngine.Object.Instantiate<NarrowingHeaderController>(this.narrowingHeaderPrefab);
            this.narrowingHeader.transform.SetParent(this.narrowingHeaderNode.transform, false);
            this.narrowingHeader.SetDropDownParent(this.narrowingHeaderDropdownNode.transform);
            this.narrowingHeader.sortButtonController.SetFilterEnabled(null);
            this.narrowingHeader.sortButtonController.SetOrderEnabled((OrderMethod[])Enum.GetValues(typeof(OrderMethod)));
            this.narrowingHeader.SetAction(new Action<string>((kwd) => {
                 // A keyword shorter than two characters counts as no keyword, and it reloads only
                 // when a real keyword was active; for example, typing "a" after "ab" clears the
                 // filter and reloads, while "a" typed after an empty keyword does nothing.
                 if (string.IsNullOrEmpty(kwd) || kwd.Length < 2) {
                     if (this.keyword != string.Empty) {
                         this.keyword = string.Empty;
                         base.StartCoroutine(InnerReload());
                     }
                 }
                 else if (kwd != this.keyword) {
                     // A keyword of two or more characters reloads only when it differs from the
                     // current one, so repeating the same search does not fetch again.
                     this.keyword = kwd;
                     base.StartCoroutine(InnerReload());
                 }
             }), new Action<OrderMethod>((order) => {
                 string orderString = order.ToString();
                 // Compares the enum's string form, the form that InnerLoad sends to the server,
                 // so choosing the order already in use does not reload.
                 if (this.sortOrderString != orderString) {
                     this.sortOrderString = orderString;
                     base.StartCoroutine(InnerReload());
                 }
             }), null);
        }

        /// <summary>
        /// CreateCell gives this cache to each cell it builds, so it has to be set before cells are
        /// created.
        /// </summary>
        public void StartLoad(TextureCache texCache) {
            this.texCache = texCache;
            base.StartCoroutine(InnerReload());
        }

        /// <summary>
        /// Rows outside the loaded range are hidden instead of being bound; binding a row within
        /// SCROLL_BUFFER of the end marks the next page as wanted.
        /// </summary>
        protected override void OnMove(FriendThumbnailSimpleController cell, int index) {
            if (0 <= index && index < this.giftUsers.Count) {
                cell.gameObject.SetActive(true);
                cell.Set(this.giftUsers[index]);
                if (this.giftUsers.Count - index < SCROLL_BUFFER) {
                    this.isLoadRequested = true;
                }
            }
            else {
                cell.gameObject.SetActive(false);
            }
        }

        protected override void OnCreateCell(FriendThumbnailSimpleController cell) {
        }

        /// <summary>
        /// Places the new cell under the scroll content and forwards the cell's selection to
        /// OnSelect, so subscribers never handle cells directly.
        /// </summary>
        protected override FriendThumbnailSimpleController CreateCell() {
            var controller = UnityEngine.Object.Instantiate(this.cellPrefab, Vector3.one, Quaternion.identity) as FriendThumbnailSimpleController;
            controller.transform.SetParent(this.Scroll.content, false);
            controller.TexCache = this.texCache;
            controller.SetSelectAction(new Action<GiftUserModel>((model) => {
                this.onSelectSubscriber.OnNext(model);
            }));
            return controller;
        }

        /// <summary>
        /// Checked after every wait so that loading stops once the scroller is disabled or
        /// destroyed.
        /// </summary>
        private bool IsActive {
            get {
                return this.gameObject != null && this.gameObject.activeInHierarchy;
            }
        }

        /// <summary>
        /// Waits one frame and then does nothing if the object has gone inactive; otherwise it
        /// takes a new processing id, which makes any load still running from an earlier reload
        /// stop at its next check.
        /// </summary>
        private IEnumerator InnerReload() {
            yield return null;
            if (!this.IsActive) {
                yield break;
            }
            long myId = this.currentProcessingId = this.currentProcessingId + 1L;
            yield return InnerLoad(this.keyword, this.sortOrderString, myId);
        }

        /// <summary>
        /// Clears the list and then loops over server pages: it waits until a page is wanted,
        /// fetches it, appends it and refreshes, and it ends after the last page, on an empty or
        /// failed response, when the object goes inactive, or when a newer reload takes over.
        /// </summary>
        private IEnumerator InnerLoad(string keyword, string order, long processingId) {
            isRunning = true;
            yield return null;
            // Clearing the data, scrolling to the top and setting isLoadRequested make the first
            // page load at once without waiting for a scroll.
            this.giftUsers.Clear();
            Refresh();
            long currentPageIndex = 0L;
            long maxPageIndex = 0L;
            this.isLoadRequested = true;
            Scroll.verticalNormalizedPosition = 1.0f;
            do {
                // Waits until OnMove asks for more rows; it also stops waiting when the object
                // goes inactive or a newer load replaces this one, and the checks below handle
                // those cases.
                yield return new WaitWhile(() => {
                    return !this.isLoadRequested && this.IsActive && (processingId == this.currentProcessingId);
                });
                if (!this.IsActive) {
                    break;
                }
                if (processingId != this.currentProcessingId) {
                    break;
                }
                GiftUsersDao giftUsersDao = new GiftUsersDao();
                Selririx.Pocoran.Model.Gift.Response.GiftUsersResponse giftUsersResponse = null;
                bool isDone = false;
                // Page numbers sent to the server start at 1, so the zero-based counter is offset
                // by one.
                giftUsersDao.Execute(
                    currentPageIndex + 1L,
                    keyword,
                    order,
                    (response) => {
                        giftUsersResponse = response;
                        isDone = true;
                    },
                    (error) => {
                        // An error is stored as a null response, so the loop treats a failed
                        // request the same as an empty result and stops, keeping the users already
                        // loaded.
                        giftUsersResponse = null;
                        isDone = true;
                    }
                );
                // The DAO reports back through callbacks, so the coroutine polls isDone instead of
                // yielding on the request itself.
                yield return new WaitWhile(() => {
                    return !isDone && this.IsActive && (processingId == this.currentProcessingId);
                });
                if (!this.IsActive) {
                    break;
                }
                if (giftUsersResponse == null || giftUsersResponse.total == 0L) {
                    break;
                }
                if (processingId != this.currentProcessingId) {
                    break;
                }
                if (currentPageIndex == 0L) {
                    // The page count is derived from the size of the first page; for example,
                    // total 45 with 20 users on page one gives ceil(2.25) = 3 pages, and the loop
                    // stops once currentPageIndex reaches 3.
                    maxPageIndex = (long)Math.Ceiling(giftUsersResponse.total / (float)giftUsersResponse.receiverStatus.Length);
                    // Shows the server's total friend count, written once from the first page.
                    this.friendTotalText.text = string.Format("現在の友達の数： {0}人", giftUsersResponse.total);
                }
                this.giftUsers.AddRange(giftUsersResponse.receiverStatus);
                currentPageIndex += 1L;
                // Updates the scroller's row count before Refresh so the new rows can be bound.
                this.ItemCount = this.giftUsers.Count;
                // Clearing the request makes the next page wait until scrolling brings the view
                // within SCROLL_BUFFER of the end again.
                this.isLoadRequested = false;
                Refresh();
            } while (currentPageIndex < maxPageIndex);
            if (IsActive) {
                Refresh();
            }
            // Only the load that is still current clears the shared state; a load that a newer
            // reload replaced leaves it to that newer one.
            if (processingId == this.currentProcessingId) {
                this.isRunning = false;
                this.currentProcessingId = 0;
            }
            yield break;
        }

        /// <summary>
        /// Empties the data and the cells together so they match; it also runs when the scroller is
        /// destroyed.
        /// </summary>
        public void ClearAll() {
            this.giftUsers.Clear();
            Clear();
        }

        private void OnDestroy() {
            ClearAll();
        }
    }

    /// <summary>
    /// Popup that shows the chosen friend with counts of gifts sent and received, obtained through
    /// ShowPopup like the other gift popups.
    /// </summary>
    public class GiftFriendSelectPopup : BasePopup {
        public const string Prefab = "Prefabs/Popup/GiftFriendSelectPopup";

        [SerializeField]
        private GiftFriendView giftFriendViewPrefab;

        private GiftFriendView giftFriendView;

        [SerializeField]
        private GameObject friendViewNode;

        /// <summary>
        /// Format string filled by SetInfo, with the user's SendGiftCount as {0} and
        /// ReceiveGiftCount as {1}.
        /// </summary>
        [SerializeField]
        [Multiline]
        private string presentCountTextFormat;

        [SerializeField]
        private Text presentCountText;

        [SerializeField]
        private UICommonButton okButton;

        [SerializeField]
        private UICommonButton closeButton;

        private System.Action onCloseAction;

        private void Awake() {
            this.giftFriendView = UnityEngine.Object.Instantiate<GiftFriendView>(this.giftFriendViewPrefab);
            this.giftFriendView.transform.SetParent(this.friendViewNode.transform, false);
        }

        public void SetInfo(GiftUserModel user, Texture thumbnailTexture) {
            this.giftFriendView.SetUser(user, thumbnailTexture);
            // The counts come from the same GiftUserModel that fills the friend view.
            this.presentCountText.text = string.Format(this.presentCountTextFormat, user.SendGiftCount, user.ReceiveGiftCount);
            this.SetCoverClickedAction(onCloseAction);
            this.Open();
        }

        /// <summary>
        /// Can be called after SetInfo to replace only the thumbnail; the rest of the popup stays
        /// as it is.
        /// </summary>
        public void SetThumbnailTexture(Texture thumbnailTexture) {
            this.giftFriendView.SetThumbnailTexture(thumbnailTexture);
        }

        public static GiftFriendSelectPopup ShowPopup(System.Action onCloseAction) {
            var popup = UnityEngine.Object.FindObjectOfType<GiftFriendSelectPopup>();
            if (popup == null) {
                popup = UnityEngine.Object.Instantiate<GiftFriendSelectPopup>(UnityEngine.Resources.Load<GiftFriendSelectPopup>(GiftFriendSelectPopup.Prefab));
                PopupManager.Instance.Attach<GiftFriendSelectPopup>(popup, null);
                popup.onCloseAction = onCloseAction;
            }
            return popup;
        }
    }

    /// <summary>
    /// Popup that shows the chosen item with a confirmation message, obtained through ShowPopup.
    /// </summary>
    public class GiftItemSelectPopup : BasePopup {
        public const string Prefab = "Prefabs/Popup/GiftItemSelectPopup";

        [SerializeField]
        private GiftItemView giftItemViewPrefab;

        private GiftItemView giftItemView;

        [SerializeField]
        private Text confirmMessage;

        [SerializeField]
        private GameObject itemViewNode;

        [SerializeField]
        private UICommonButton okButton;

        [SerializeField]
        private UICommonButton closeButton;

        private System.Action onCloseAction;

        private void Awake() {
            this.giftItemView = UnityEngine.Object.Instantiate<GiftItemView>(this.giftItemViewPrefab);
            this.giftItemView.transform.SetParent(this.itemViewNode.transform, false);
        }

        public void SetInfo(GiftItemModel model) {
            this.giftItemView.SetModel(model);
            this.SetCoverClickedAction(onCloseAction);
            this.Open();
        }

        /// <summary>
        /// Changes only the text and does not open the popup, so it works before or after SetInfo.
        /// </summary>
        public void SetConfirmMessage(string msg) {
            this.confirmMessage.text = msg;
        }

        public static GiftItemSelectPopup ShowPopup(System.Action onCloseAction) {
            var popup = UnityEngine.Object.FindObjectOfType<GiftItemSelectPopup>();
            if (popup == null) {
                popup = UnityEngine.Object.Instantiate<GiftItemSelectPopup>(UnityEngine.Resources.Load<GiftItemSelectPopup>(GiftItemSelectPopup.Prefab));
                PopupManager.Instance.Attach<GiftItemSelectPopup>(popup, null);
                popup.onCloseAction = onCloseAction;
            }
            return popup;
        }
    }
}
namespace Selririx.Pocoran.Model.Gift {
    /// <summary>
    /// Child view showing a user's name, level, biography and avatar thumbnail; the popups create
    /// it and fill it through one of the SetUser overloads.
    /// </summary>
    public class GiftFriendView : MonoBehaviour {
        [SerializeField]
        private Text frindNameText;

        [SerializeField]
        private Text levelText;

        [SerializeField]
        private Text biographyText;

        [SerializeField]
        private GameObject friendThumbnailImageNode;

        /// <summary>
        /// Created on first use by whichever of SetUser or SetThumbnailTexture runs first, then
        /// shared by both.
        /// </summary>
        private AvatarThumbnailController avatarThumbnailController;

        [SerializeField]
        private RectMask2D friendThumbnailMask;

        private void Awake() {
            // Name and biography start empty so that no placeholder text shows before SetUser; the
            // level text is not reset here.
            this.frindNameText.text = string.Empty;
            this.biographyText.text = string.Empty;
        }

        /// <summary>
        /// Fills the profile texts, shows the given texture as the thumbnail and starts loading the
        /// like-level icon by account id; it always returns true.
        /// </summary>
        public bool SetUser(GiftUserModel model, Texture thumbnailTexture) {
            var profile = model.Profile;
            this.frindNameText.text = profile.name;
            this.biographyText.text = profile.biography;
            this.levelText.text = "Lv. " + profile.level;
            if (this.avatarThumbnailController == null) {
                this.avatarThumbnailController = AvatarThumbnailController.Create(this.friendThumbnailImageNode.transform, null);
            }
            SetThumbnailTexture(thumbnailTexture);
            this.avatarThumbnailController.LoadLikeLevelIcon(profile.userAccountId, null);
            return true;
        }

        /// <summary>
        /// Instead of taking a texture, this overload hands the whole OtherUserInformation to the
        /// thumbnail controller to load the avatar.
        /// </summary>
        public bool SetUser(OtherUserInformation otherUserInfo) {
            var profile = otherUserInfo.userProfile;
            this.frindNameText.text = profile.name;
            this.biographyText.text = profile.biography;
            this.levelText.text = "Lv. " + profile.level;
            if (this.avatarThumbnailController == null) {
                this.avatarThumbnailController = AvatarThumbnailController.Create(this.friendThumbnailImageNode.transform, null);
            }
            this.avatarThumbnailController.Load(otherUserInfo, null);
            return true;
        }

        public void SetThumbnailTexture(Texture thumbnailTexture) {
            if (this.avatarThumbnailController == null) {
                this.avatarThumbnailController = AvatarThumbnailController.Create(this.friendThumbnailImageNode.transform, null);
            }
            this.avatarThumbnailController.SetAvatarThumbnailImage(thumbnailTexture);
        }

        public void SetThumbnailMaskEnabled(bool isEnabled) {
            this.friendThumbnailMask.enabled = isEnabled;
        }
    }

    /// <summary>
    /// Child view for a single item: its image, name, release label, rarity stars and status icons,
    /// filled by SetModel.
    /// </summary>
    public class GiftItemView : MonoBehaviour {
        [SerializeField]
        private UIImageItem itemImage;

        [SerializeField]
        private Text itemNameText;

        [SerializeField]
        private Text itemGachaNameText;

        [SerializeField]
        private GameObject[] rarityStarImages;

        [SerializeField]
        private GameObject isEvolutedNode;

        [SerializeField]
        private GameObject icSpecialNode;

        [SerializeField]
        private GameObject icLimitNode;

        [SerializeField]
        private GameObject icExchangeNode;

        [SerializeField]
        private GameObject icPresentNode;

        /// <summary>
        /// Clears the texts and hides the evolved marker and all stars so that an empty view shows
        /// nothing until SetModel runs.
        /// </summary>
        private void Awake() {
            this.itemNameText.text = string.Empty;
            this.itemGachaNameText.text = string.Empty;
            this.isEvolutedNode.SetActive(false);
            foreach (GameObject obj in this.rarityStarImages) {
                obj.SetActive(false);
            }
        }

        /// <summary>
        /// Returns false and logs without changing the display when the model or its Item is
        /// missing; otherwise it fills every part and returns true.
        /// </summary>
        public bool SetModel(GiftItemModel model) {
            if (model == null || model.Item == null) {
                Debug.LogError("unknown item....");
                return false;
            }
            var item = model.Item;
            string itemName = item.GetItemName();
            // Names longer than 20 characters are cut to their first 18 plus "..."; for example, a
            // 25-character name becomes 21 characters, while names of 19 or 20 characters are kept
            // as they are.
            if (itemName.Length > 20) {
                itemName = itemName.Substring(0, 18) + "...";
            }
            this.itemNameText.text = itemName;
            var gacha = model.Gacha;
            if (gacha != null) {
                // Writes the gacha's formatted start date on one line and its name on the next;
                // when there is no gacha, the text keeps its earlier value.
                this.itemGachaNameText.text = gacha.StartAt.ToString("yyyy年MM月dd日 リリース\n") + gacha.name;
            }
            this.isEvolutedNode.SetActive(model.Placement != null && model.Placement.IsTypeExchange);
            this.itemImage.LoadDispFromItemMaster(item);
            int rarity = item.GetRarity();
            // Lights the first rarity stars; for example, rarity 3 with five star objects turns on
            // indices 0 to 2 and hides 3 and 4.
            for (int i = 0; i < this.rarityStarImages.Length; i++) {
                this.rarityStarImages[i].SetActive(i < rarity);
            }
            // The special-display icon comes from the categorized master item with the same id.
            var itemModel = ServerMasterManager.Instance.GetItemModel<ItemModelCategorized>(item.id);
            this.icSpecialNode.SetActive(itemModel.HasSpecialDispType());
            // Without placement data the limit icon is shown and the exchange icon hidden; with
            // placement data both follow the placement's flags.
            if (model.Placement != null) {
                this.icLimitNode.SetActive(model.Placement.IsOtherType);
                this.icExchangeNode.SetActive(model.Placement.IsTypeExchange);
            }
            else {
                this.icLimitNode.SetActive(true);
                this.icExchangeNode.SetActive(false);
            }
            this.icPresentNode.SetActive(model.IsGiftRecieved);
            return true;
        }
    }
}
namespace Selririx.Pocoran.Controller.Gift {
    /// <summary>
    /// Popup that shows a received gift item together with its sender's name, avatar and message,
    /// with a loading node shown until the sender data is in place.
    /// </summary>
    public class GiftRecievedItemPopup : BasePopup {
        public const string Prefab = "Prefabs/Popup/GiftRecievedItemPopup";

        private AvatarCircleThumbnailController avatarCircleThumbnailController;

        [SerializeField]
        private GameObject avatarThumbnailNode;

        [SerializeField]
        private GameObject loadingNode;

        [SerializeField]
        private GiftItemView giftItemViewPrefab;

        private GiftItemView giftItemView;

        [SerializeField]
        private GameObject itemViewNode;

        [SerializeField]
        private UICommonButton okButton;

        [SerializeField]
        private UICommonButton closeButton;

        [SerializeField]
        private Text senderNameText;

        [SerializeField]
        private Text senderMessageText;

        private System.Action onCloseAction;

        private void Awake() {
            this.giftItemView = UnityEngine.Object.Instantiate<GiftItemView>(this.giftItemViewPrefab);
            this.giftItemView.transform.SetParent(this.itemViewNode.transform, false);
            this.senderNameText.text = string.Empty;
            this.senderMessageText.text = string.Empty;
        }

        /// <summary>
        /// Fills everything at once from data the caller already has, applying the given texture
        /// after Load, then opens the popup and hides the loading node.
        /// </summary>
        public void SetInfo(GiftItemModel item, UserProfile senderProfile, Texture avatarTexture, string message) {
            if (this.avatarCircleThumbnailController == null) {
                this.avatarCircleThumbnailController = AvatarCircleThumbnailController.Create(this.avatarThumbnailNode.transform, null);
            }
            this.giftItemView.SetModel(item);
            this.senderNameText.text = senderProfile.GetName();
            this.senderMessageText.text = message;
            this.SetCoverClickedAction(onCloseAction);
            this.avatarCircleThumbnailController.Load(senderProfile, 1u, null, null, null);
            this.avatarCircleThumbnailController.SetAvatarThumbnailImage(avatarTexture);
            Open();
            this.loadingNode.SetActive(false);
        }

        /// <summary>
        /// Looks up the item's sender from the server: it checks that the owned item exists and is
        /// a gift, fetches the gift info by GiftId, then fetches the sender's profile; a failure at
        /// any step logs and closes the popup.
        /// </summary>
        public void SetInfo(GiftItemModel item) {
            if (this.avatarCircleThumbnailController == null) {
                this.avatarCircleThumbnailController = AvatarCircleThumbnailController.Create(this.avatarThumbnailNode.transform, null);
            }
            this.giftItemView.SetModel(item);
            var ownedItem = OwnedItemManager.Instance.GetIdentifiedItemById(item.OwnedItemId);
            // Both checks close the popup before it has been opened and before any request is
            // made.
            if (ownedItem == null) {
                Debug.LogError("ownedItem is null");
                Close();
                return;
            }
            if (!ownedItem.IsGift) {
                Debug.LogError("this is not gift item");
                Close();
                return;
            }
            GiftRecievedInfoDao giftRecievedInfoDao = new GiftRecievedInfoDao();
            giftRecievedInfoDao.Execute(
                ownedItem.GiftId,
                (response) => {
                    // Opens as soon as the gift info arrives and shows the message; the loading
                    // node stays visible until the sender's profile has loaded.
                    Open();
                    Debug.Log("gift sender = " + response.senderId);
                    this.senderMessageText.text = response.message;
                    OtherUserDataManager.Instance.Get(
                        response.senderId,
                        (otherUserInfo) => {
                            // The profile arrives later, so the popup checks that it still exists
                            // before touching its views.
                            if (this.gameObject == null) {
                                return;
                            }
                            this.senderNameText.text = otherUserInfo.userProfile.GetName();
                            this.loadingNode.SetActive(false);
                            this.avatarCircleThumbnailController.Load(otherUserInfo, 0u, null, null, null);
                        },
                        (error) => {
                            Debug.LogError(error);
                            Close();
                            return;
                        }
                    );
                },
                (error) => {
                    Debug.LogError(error);
                    Close();
                    return;
                }
            );
            // This runs right after the request is issued and before any response, so the cover
            // callback is set while the popup waits.
            this.SetCoverClickedAction(onCloseAction);
        }

        /// <summary>
        /// Uses the same reuse-or-create steps as the other popups; in addition, a newly created
        /// instance starts at zero scale.
        /// </summary>
        public static GiftRecievedItemPopup ShowPopup(System.Action onCloseAction) {
            var popup = UnityEngine.Object.FindObjectOfType<GiftRecievedItemPopup>();
            if (popup == null) {
                popup = UnityEngine.Object.Instantiate<GiftRecievedItemPopup>(UnityEngine.Resources.Load<GiftRecievedItemPopup>(GiftRecievedItemPopup.Prefab));
                PopupManager.Instance.Attach<GiftRecievedItemPopup>(popup, null);
                popup.onCloseAction = onCloseAction;
                popup.transform.localScale = Vector3.zero;
            }
            return popup;
        }
    }
}
