/*
 * Runs the avatar dressing screen. EndOfInitialize wires the header and buttons to FSM events,
 * collects owned fashion item ids and outfits, spawns the player mannequin, then waits for its
 * equipped list, the item container and a time fetch. Taps on items or buttons go through the FSM;
 * the handlers dress or undress the mannequin, save, reset or change scene, and most finish by
 * sending "IDLE". Shared state is the mannequin's equipped list, the ids worn by other outfits,
 * and the loaded outfit, which is compared with the mannequin's live outfit to ask before
 * discarding changes.
 */
using System.Linq;
using DG.Tweening.Core.Enums;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;

using Selririx.Framework;
using Selririx.Pocoran;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using UnityEngine;
using UniRx;
using UnityEngine.UI;

namespace Selririx.Pocoran.Brains {
    /// <summary>
    /// Coordinates the mannequin, category tabs and item list; every user action is gated on the
    /// FSM being in "Idle".
    /// </summary>
    public class AvatarItemBrain : BaseBrain<AvatarItemBrain> {

		/// <summary>
		/// Serialized private field; wired to TAP_SEND_GIFT like the public buttons.
		/// </summary>
		[SerializeField]
		UICommonButton btnSendGift;

		public TabLineItemContainerController itemContainer;
		public TabGroupController tabCategory;
		/// <summary>
		/// Also reassigned by IsShowWearing each time that property is read.
		/// </summary>
		TabGroupCellController selectedCategoryTab;
		
		public CommonHeader header;
		public UIImageButton btnReset;
		public UIImageButton btnRemove;
		public UIImageButton btnSave;
		public UIImageButton btnExchange;
		public CanvasGroup objName;
		public Text txtSelected;
		public ArrowObjectController arrowItem;
		public ArrowObjectController arrowTab;
		public ScrollRect scrollItem;
		public ScrollRect scrollTab;
		public Animation animFocus;
		public ManekinTextureController manekin;
		public GameObject objManekinParent;
		public Material grayScale;

		/// <summary>
		/// Holds the same list object as the mannequin's equipedOwnedIds, so it follows the
		/// mannequin's changes; it stays null until the mannequin callback runs, which
		/// EndOfInitialize waits on.
		/// </summary>
		List<long> equiped;
		List<UserOutfit> outfit;
		UserOutfit currentOutfit;
		ItemExchangeSeries exchangeSeries;
		TabFashionItemController.TabFashionItemControllerInfo categoryInfoMap;

		/// <summary>
		/// Owned ids equipped by every outfit except the current one; rebuilt in LoadOutfit, and
		/// IsEquipable refuses these ids.
		/// </summary>
		List<long> otherEquped = new List<long>();

        Subject<string> fadeName;

		/// <summary>
		/// Owned fashion item ids without duplicates; used to filter exchange series and passed on
		/// to the exchange scene.
		/// </summary>
		List<long> elements = new List<long>();

		/// <summary>
		/// Stays false until the Appeared_Closet animation completes, so posing and standing are
		/// skipped before then.
		/// </summary>
		bool animationEnable;
        Dictionary<string, Model.ManekinMotionModel> motionContext = new Dictionary<string, Model.ManekinMotionModel>();
        /// <summary>
        /// Together with _name this builds the initial tab key "all-new"; if no tab has key "all",
        /// the first tab is used.
        /// </summary>
        string _parent = "all";
        string _name = "new";

        public AvatarItemBrain() {
        }

	    public bool IsIdle { get { return fsm.ActiveStateName == "Idle"; } }
        /// <summary>
        /// True only when the x scale is exactly 1.75.
        /// </summary>
        public bool IsFocus { get { return animFocus.transform.localScale.x == 1.75f; } }

        /// <summary>
        /// True when the current category tab's selected index key is "all-wearing"; false when no
        /// tab is current.
        /// </summary>
        bool IsShowWearing {
            get {
                if (tabCategory.Current == null)
                    return false;

                selectedCategoryTab = tabCategory.Current as TabGroupCellController;
                return selectedCategoryTab.CurrentIndex.key == "all-wearing";
            }
        }

        void Start() {
			SingletonMonoBehaviour<CameraMoveManager>.Instance.stopCameraMove = true;
			// FinalizeScene disposes the tabs, buttons and header when the scene ends.
			ApplicationMonoBehaviour<SceneManager>.Instance.SetSceneEndCallback(FinalizeScene);
		}

		void FinalizeScene() {
			tabCategory.Dispose();
			btnExchange.Dispose();
			btnRemove.Dispose();
			btnReset.Dispose();
			btnSave.Dispose();
			header.Dispose();
		}

		/// <summary>
		/// Releases images only; disposal is left to FinalizeScene.
		/// </summary>
		void OnDisable() {
			tabCategory.ReleaseImages();
			btnExchange.ReleaseImages();
			btnRemove.ReleaseImages();
			btnReset.ReleaseImages();
			btnSave.ReleaseImages();
			header.ReleaseImages();
        }

        protected override IEnumerator EndOfInitialize()
        {
            header.Init(
                () => fsm.SendEvent("TAP_BACK"),
                () => fsm.ActiveStateName == "Idle"
            );
            // Each button is paired with IsIdle, the same guard the header uses.
            btnReset.SetAction(_ => fsm.SendEvent("TAP_LOAD_AVATAR"), () => IsIdle);
            btnRemove.SetAction(_ => fsm.SendEvent("TAP_SET_BEGINER"), () => IsIdle);
            btnSave.SetAction(_ => fsm.SendEvent("TAP_SAVE"), () => IsIdle);
            btnExchange.SetAction(_ => fsm.SendEvent("TAP_EXCHANGE"), () => IsIdle);
            btnSendGift.SetAction(_ => fsm.SendEvent("TAP_SEND_GIFT"), () => IsIdle);

            // 選んだアイテムの名前
            fadeName = new Subject<string>();
            // An empty value fades the name out and leaves the old text in place during the fade;
            // DOKill stops any running fade first so two fades never overlap.
            fadeName.Subscribe(value => {
                objName.DOKill();
                objName.DOFade(string.IsNullOrEmpty(value) ? 0 : 1, .5f);
                if (!string.IsNullOrEmpty(value)) {
                    txtSelected.text = value;
                }
            }).AddTo(this);

            // Cleared so that a repeated initialize does not keep stale ids.
            elements.Clear();

            var fashionItems = ApplicationMonoBehaviour<UserDataManager>.Instance.GetFashionItem();
            foreach (var item in fashionItems)
                elements.AddIfNotExists(item.itemId);

            outfit = ApplicationMonoBehaviour<UserDataManager>.Instance.GetOutfit();

            // Set by the GetTime callback; the wait loop below does not finish until it is true.
            bool isInitTimeManager = false;

            ApplicationMonoBehaviour<Manager.DateTimeManager>.Instance.GetTime (
                (time) => {
                    isInitTimeManager = true;
                }, OnError
            );

            ApplicationMonoBehaviour<ManekinManager>.Instance.GetPlayerManekin(a => {
                a.Put(objManekinParent.transform, true, null, 0);

                // 基底クラスで持っている人とは別の人なので注意
                manekin = a.TextureController;
                // From here on equiped is non-null, which ends the first wait loop.
                equiped = manekin.equipedOwnedIds;

                // コントローラに設置する前に一時的に非表示にしておく
                manekin.Show = false;

                // Loads the first outfit, so at least one outfit is required; the mannequin stays
                // hidden until EndOfReady shows it.
                LoadOutfit(0, () => manekin.Show = false);
            });

            while (equiped == null) {
                yield return null;
            }

            yield return null;

            // 次のフレームでアイテムコンテナを作る
            yield return null;
            // Runs only after equiped is set, because the category data is built from it.
            InitItemContainer();

            yield return null;

            // Keeps forcing the mannequin hidden each frame until the container and time are
            // ready.
            while(!itemContainer.IsInit() || !isInitTimeManager) {
                manekin.Show = false;
                yield return null;
            }

            var story = UserDataManager.Instance.GetStory (103L);
            if (story != null && story.PackageId == 1030002L) {
                // Hiding the header also hides its back action.
                header.gameObject.SetActive (false);
            }
        }

		void InitItemContainer() {
			// エグジットカウンターのデータを作る
			// モデルクラスをつくらない理由は、この画面上でのみ使う独特なデータだから
			var currentTime = ApplicationMonoBehaviour<Selririx.Pocoran.Manager.DateTimeManager>.Instance.GetTime ();
			var level = UserDataManager.Instance.GetCurrentLevel().level;
			List<ItemExchangeSeries> exchanges = new List<ItemExchangeSeries>(ServerMasterManager.Instance.GetItemExchangeSeries());
			// Keeps only series that IsMoveEnable accepts for the current time and owned ids, then
			// sorts by ascending seriesId, so ids 7, 3, 5 leave series 3 in exchanges[0].
			exchanges.RemoveAll(a => !a.IsMoveEnable(currentTime, elements));
            exchanges.Sort((a1, a2) => { return a1.seriesId.CompareTo(a2.seriesId); });
            if(exchanges.Count > 0) {
                exchangeSeries = exchanges[0];
                // The first callback opens the series list with every series, the second opens the
                // detail of the first series; both need level 10 or above, so level 9 shows the
                // level-limit alert.
                itemContainer.SetExchange(exchanges, (btn) => {
					if(level < 10){
						AlertManager.Instance.ShowAlert(AlertManager.AlertMessage.ITEM_EXCHANGE_LEVEL_LIMIT, false);
					}else{
						// Goes busy before any popup; cancel or dismiss returns to idle through
						// GoIdle.
						fsm.GoBusy();
						var nextArgs = new Dictionary<string, object>();
                        nextArgs["infos"] = exchanges;
                        if (IsChangeAvatar()) {
                            PopupManager.Instance.CreateBasicPopup("アバターの変更は破棄されます。\nよろしいですか？", GoIdle, new BasicPopup.ButtonInfo(BasicPopup.ButtonType.CANCEL, GoIdle), new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK_ORANGE, () => {
                                ApplicationMonoBehaviour<SceneManager>.Instance.Load(SceneManager.SceneName.ItemExchangeSeries, nextArgs);
                            }));
						} else {
                            ApplicationMonoBehaviour<SceneManager>.Instance.Load(SceneManager.SceneName.ItemExchangeSeries, nextArgs);
						}
                    }
                }, (btn) => {
                    if(level < 10) {
						AlertManager.Instance.ShowAlert(AlertManager.AlertMessage.ITEM_EXCHANGE_LEVEL_LIMIT, false);
					}else{
						fsm.GoBusy();
						var nextArgs = new Dictionary<string, object>();
                        nextArgs["info"] = exchanges[0];
                        nextArgs["Sorted"] = true;
                        if (IsChangeAvatar()) {
                            PopupManager.Instance.CreateBasicPopup("アバターの変更は破棄されます。\nよろしいですか？", GoIdle, new BasicPopup.ButtonInfo(BasicPopup.ButtonType.CANCEL, GoIdle), new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK_ORANGE, () => {
                                ApplicationMonoBehaviour<SceneManager>.Instance.Load(SceneManager.SceneName.ItemExchangeDetail, nextArgs);
                            }));
						} else {
                            ApplicationMonoBehaviour<SceneManager>.Instance.Load(SceneManager.SceneName.ItemExchangeDetail, nextArgs);
						}
                    }
                });
            }
            
            // 持っているお着がえアイテムをタブごとに
            categoryInfoMap = new TabFashionItemController.TabFashionItemControllerInfo();
            // Builds the per-tab data from the equipped ids and the ids taken by other outfits.
            categoryInfoMap.Initialize(equiped, otherEquped);
            tabCategory.Init(() => IsIdle);

            // Image updates are on only while the container is set up and refreshed.
            tabCategory.UpdateImages = true;
            // The container is initialized once and only refreshed afterwards.
            if(!itemContainer.IsInit()){
                itemContainer.Init<TabFashionItemController>(categoryInfoMap, itemContainer_OnClick, () => IsIdle);
            }
            itemContainer.Refresh();

            tabCategory.UpdateImages = false;

            string key = string.Format("{0}-{1}", _parent, _name);
            var parentTab = tabCategory.tabs.Find(a => a.key == _parent);
            if(parentTab != null){
                selectedCategoryTab = parentTab as TabGroupCellController;
                // Opens the parent tab and selects its child key, for example "all-new".
                selectedCategoryTab.ShowAndSetTab(tabCategory, key);
            }else{
                tabCategory.SetTab(tabCategory.tabs[0].key);
            }
        }


        /// <summary>
        /// Clears the mannequin's tracks, plays the closet entrance animation, and shows the
        /// mannequin two frames later; its completion enables posing and returns to standing.
        /// </summary>
        protected override IEnumerator EndOfReady()
        {
            manekin.Manekin.state.ClearTracks();
            yield return null;

            manekin.AnimationController.SetAnimation("Appeared_Closet", 0, false, () =>
                {
                    animationEnable = true;
                    AnimationStop();
                });

            yield return null;
            yield return null;
            manekin.Show = true;
        }
        
        /// <summary>
        /// Rebuilds wearing data and the list, shows the mannequin, and hides the cover that OnSave
        /// showed under the same name.
        /// </summary>
        void OnIdle() {
            CreateWearingItems();
            itemContainer.Refresh();
            manekin.Show = true;

            PopupCover.Instance.Hide(name);
        }

        /// <summary>
        /// Strips every item; on success it clears the name, stands, and re-shows "all-wearing"
        /// when that tab is open so the list matches; on failure a popup returns to idle.
        /// </summary>
        void OnSetBeginnerAvatar() {
            Debug.LogWarning("OnSetBeginnerAvater");
            manekin.RemoveAll(
                () =>{
                    CreateWearingItems();
                    
                    itemContainer.Refresh();
                    fadeName.OnNext(string.Empty);
                    AnimationStop();
                    if(IsShowWearing){
                        itemContainer.Show("all-wearing");
                    }
                    
                    GoIdle();
                },
                error =>
                {
                    // 着脱に失敗したら戻る
					SingletonMonoBehaviour<PopupManager>.Instance.CreateBasicCoverPopup("読み込みに失敗しました", GoIdle, new BasicPopup.ButtonInfo(BasicPopup.ButtonType.CLOSE, GoIdle));
                });
        }
        
        /// <summary>
        /// Releases the cached own-avatar texture when a 32 cache exists, then rebuilds the
        /// mannequin from the loaded outfit, dropping unsaved changes; otherEquped stays as it is.
        /// </summary>
        void OnLoadAvatar() {
            var cache = ManekinTextureCache.Instance;
            if (cache.HasCache32()) {
                var cacheData = cache.GetSelf(currentOutfit.avatarId, true);
                if (cacheData != null) {
                    cacheData.Release();
                }
            }

            manekin.InitPlayer(
                currentOutfit,
                () => {
                    AnimationStop();
                    GoIdle();
                },
                null,
                null
            );
            fadeName.OnNext(string.Empty);
        }

        void OnLoadExchangeScene() {
            Action nextAction = ()=>{
                Dictionary<string, object> nextArgs = new Dictionary<string, object>();
                // The lowest-id series picked in InitItemContainer; it stays null when no series
                // qualified.
                nextArgs["info"] = exchangeSeries;

                nextArgs["elements"] = elements;
                ApplicationMonoBehaviour<SceneManager>.Instance.Load(
                    SceneManager.SceneName.ItemExchangeDetail,
                    nextArgs);
                PopupCover.Instance.Hide();
            };

            // 着替えてたら先に警告を出す
            if(IsChangeAvatar()){
                Selririx.Framework.SingletonMonoBehaviour<PopupManager>.Instance.CreateBasicPopup(
                    "アバターの変更は破棄されます。\nよろしいですか？",
                    GoIdle,
                    new BasicPopup.ButtonInfo(BasicPopup.ButtonType.CANCEL, GoIdle),
                    new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK_ORANGE, nextAction)
                );
            }else{
                nextAction();
            }
            
        }
        

        /// <summary>
        /// Goes back when the scene is already in history, in which case sceneParam is unused, and
        /// loads it otherwise; asks first when the outfit has unsaved changes.
        /// </summary>
        void GoScene(SceneManager.SceneName sceneName, Dictionary<string, object> sceneParam) {
            Action nextAction = ()=>{
                if(ApplicationMonoBehaviour<SceneManager>.Instance.Has(sceneName)){
                    ApplicationMonoBehaviour<SceneManager>.Instance.Back(sceneName);
                }else{
                    ApplicationMonoBehaviour<SceneManager>.Instance.Load(sceneName, sceneParam);
                }
            };

            // 着替えてたら先に警告を出す
            if (IsChangeAvatar ()) {
                Selririx.Framework.SingletonMonoBehaviour<PopupManager>.Instance.CreateBasicPopup(
                    "アバターの変更は破棄されます。\nよろしいですか？",
                    GoIdle,
                    new BasicPopup.ButtonInfo(BasicPopup.ButtonType.CANCEL, GoIdle),
                    new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK_ORANGE, nextAction)
                );
            } else {
                nextAction();
            }
        }

        // BACKボタンが押されたら
        void OnBack() {
            GoScene(SceneManager.SceneName.ItemTop, new Dictionary<string, object>());
        }
        
        // ギフト送信ボタンが押されたら
        void OnSendGift() {
			var arg = new Dictionary<string, object>();
			SendGiftBrain.PackSceneParam (arg, true);
			GoScene(SceneManager.SceneName.SendGift, arg);
		}

        // アイテムが押されたら着る・脱ぐ
        void itemContainer_OnClick(TabFashionItemController item) {
            // worn is the first owned id of this item that is equipped, or 0 when none is;
            // selectable 0 means nothing can be put on.
            long worn = item.ownedIdentifiedItemIdList.Find(id => equiped.Contains(id));
            long selectable = item.GetSelectableItem();
            // Returns without going busy when nothing is worn and the selectable id is missing or
            // already used by another outfit.
            if (worn == 0 && (selectable == 0 || !IsEquipable(selectable))) return;

            fsm.GoBusy();
            Action success = () => {
                // worn 0 means the item was just put on, so its name shows and the mannequin
                // poses; otherwise the name fades and it stands.
                if (worn == 0) {
                    fadeName.OnNext(item.master.GetItemName());
                    PlayAvatarAnimation(item.itemId);
                } else {
                    fadeName.OnNext(string.Empty);
                    AnimationStop();
                }
                CreateWearingItems();
                if (IsShowWearing) {
                    itemContainer.Show("all-wearing");
                } else {
                    itemContainer.Refresh();
                }
                GoIdle();
            };
            // A failure returns to idle without a message.
            Action<Exception> failer = _ => GoIdle();

            if (worn != 0) {
                manekin.Remove(worn, success, failer);
            } else {
                manekin.Set(selectable, item.itemId, success, failer);
            }
        }

        // 保存ボタンが押されたら
        void OnSave() {
            // The cover is hidden in OnIdle once GoIdle moves the FSM back.
            PopupCover.Instance.Show(name);
            manekin.Save(GoIdle, error => {
                AlertManager.Instance.ShowAlert(AlertManager.AlertMessage.NETWORK_ERROR);
                GoIdle();
            });
        }

        void GoIdle() {
            fsm.SendEvent("IDLE");
        }

		/// <summary>
		/// Selects an outfit and gathers the ids equipped by all other outfits before rebuilding
		/// the mannequin.
		/// </summary>
		void LoadOutfit(int index, Action onComplete) {
			currentOutfit = outfit[index];

            otherEquped.Clear();
            foreach (var o in outfit) {
                if (o == currentOutfit)
                    continue;

                otherEquped.AddRange(o.GetEquipedIdentifiedId());
            }

			manekin.InitPlayer(
				currentOutfit,
				() => { if (onComplete != null) onComplete(); },
				null,
				null
			);
        }

        bool IsEquipable(long ownedIdentifiedId)
        {
            return !otherEquped.Contains(ownedIdentifiedId);
		}

        /// <summary>
        /// Refreshes the tab data's wearing state and rebuilds the motion context from the
        /// mannequin's current outfit.
        /// </summary>
        void CreateWearingItems() {
            categoryInfoMap.SetWearingDictionaries(manekin.outfit, equiped, otherEquped);
            motionContext = manekin.AnimationController.CreateShopMotionContext(manekin.outfit);
        }

        void PlayAvatarAnimation(long itemId) {
            if (animationEnable) {
                manekin.AnimationController.ShopPosing(itemId, motionContext);
            }
        }

        /// <summary>
        /// True when the mannequin's live outfit differs from the loaded one; every scene change
        /// checks it before asking to discard.
        /// </summary>
        bool IsChangeAvatar() {
			return !currentOutfit.IsEquals(manekin.outfit);
        }

        void AnimationStop() {
            if(animationEnable) {
                manekin.AnimationController.Stand();
            }
        }
    }
}
