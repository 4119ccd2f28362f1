/*
 * Runs the gift-sending screen: the user picks an owned item from a fashion or interior table,
 * picks a friend from a sliding list, types an optional message, confirms, and the gift is sent
 * through SendGiftDao. Awake sets up the name-fade stream and reads the default table type from
 * the scene info. EndOfInitialize waits for the data managers and wires the empty-table notice and
 * help button, and EndOfReady wires the remaining buttons and opens the default table. Item and
 * friend choices are committed only from popup OK actions into selectedItem and selectedFriend.
 * After each change AutoActive decides which panel to show, and UpdateUI redraws the guides,
 * labels and confirm look.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Selririx.Framework;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controller.Gift;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Controllers.Item;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model.Gift;
using Selririx.Pocoran.Model.Gift.Response;
using Selririx.Pocoran.Utils;
using UniRx;

namespace Selririx.Pocoran.Brains {
	/// <summary>
	/// プレゼント送信ブレイン
	/// </summary>
	public class SendGiftBrain : BaseBrain<SendGiftBrain>{
		public const string HELP_PATH = "/help/15";
		/// <summary>
		/// Key that PackSceneParam writes into the scene parameters and Awake reads back to choose
		/// the initially opened table.
		/// </summary>
		private const string PARAM_DEFAULT_IS_FASION = "SendGiftBrain$PARAM_DEFAULT_IS_FASION";
		private const string defaultMessage = "";


		[SerializeField] private CommonHeader header = null;
		[SerializeField] private GameObject controlNode = null;
		[SerializeField] private GameObject disabledGiftNode = null;
		[SerializeField] private UICommonButton helpButton = null;
		[SerializeField] private RawImage topBackgroundImage = null;
		[SerializeField] private Texture topBackgroundFashion = null;
		[SerializeField] private Texture topBackgroundInterior = null;
		[SerializeField] private Sprite labelBackgroundActive = null;
		[SerializeField] private Sprite labelBackgroundInActive = null;

		[SerializeField] private CanvasGroup objName = null;
		[SerializeField] private Text txtSelected = null;

		[SerializeField] private UIImageButton switchItemTypeButton = null;
		[SerializeField] private Sprite switchItemTypeFashion = null;
		[SerializeField] private Sprite switchItemTypeInterior = null;

		[SerializeField] private Image sendItemLabelBackgroundImage = null;
		[SerializeField] private Image sendItemDispBackgroundImage = null;
		[SerializeField] private Image sendToLabelBackgroundImage = null;
		[SerializeField] private Image sendToDispBackgroundImage = null;

		[SerializeField] private FashionItemTableController fashionGiftItemController = null;
		[SerializeField] private InteriorItemTableController interiorGiftItemController = null;

		[SerializeField] private UIImageItem selectedItemImage = null;
		[SerializeField] private UICommonButton selectItemButton = null;
		[SerializeField] private Image[] itemGuideImage = null;
		[SerializeField] private Image[] friendGuideImage = null;

		/// <summary>
		/// Set only from the item popup's OK action and cleared by every SetPresentController call;
		/// together with selectedFriend it enables the confirm button.
		/// </summary>
		GiftItemModel selectedItem = null;

		[SerializeField] private RawImage selectedFriendImage = null;
		[SerializeField] private UICommonButton selectFriendButton = null;

		[SerializeField] private GiftFriendScroller friendScroller = null;
		[SerializeField] private GameObject friendContainer = null;
		[SerializeField] private Animation friendSlideAnimation = null;
		[SerializeField] private UICommonButton friendCloseButton = null;

		/// <summary>
		/// The friend's thumbnail stays taken from texCache while selected and is released when
		/// another friend replaces it or after a successful send.
		/// </summary>
		private GiftUserModel selectedFriend = null;

		/// <summary>
		/// Null until the first SetPresentController call; ToggleSwitchPresentType compares against
		/// it to pick the other table.
		/// </summary>
		private ItemTableController currentPresentController = null;
		private TextureCache texCache = null;

		[SerializeField] private InputField messageField = null;
		[SerializeField] private UICommonButton confirmButton = null;

		[SerializeField] private Image confirmActiveImage = null;
		[SerializeField] private Image confirmDeactiveImage = null;

		[SerializeField] private GameObject emptyMessageNode = null;

		/// <summary>
		/// Pushing a name shows it in the fading label; pushing an empty string fades the label
		/// out.
		/// </summary>
		private new Subject<string> fadeName;
		private bool animationEnable;
		/// <summary>
		/// Stays false until EndOfReady reaches its end, and is passed to each table's Open call.
		/// </summary>
		private bool canSendGift;

		public bool IsIdle{
			get{
				// The header only allows back taps while the state machine is in the "Idle" state.
				return (fsm.ActiveStateName == "Idle");
			}
		}

		protected override void Awake(){
			base.Awake();

			friendContainer.SetActive(false);

			texCache = this.gameObject.AddComponent<TextureCache>();

			// Do runs for every value at once, so a name fades in within 0.5 s. Throttle emits
			// only after 2 s with no new value, so the label fades out 2 s after the last name.
			// DOKill stops the previous tween so quick successive selections do not fight.
			fadeName = new Subject<string>();
			fadeName
				.Do(value => {
					if(string.IsNullOrEmpty(value)){
						objName.DOKill();
						objName.DOFade(0.0f, 0.5f);
					}else{
						objName.DOKill();
						objName.DOFade(1.0f, 0.5f);
						txtSelected.text = value;
					}
				})
				.Throttle(System.TimeSpan.FromSeconds(2))
				.Subscribe(_ => {
					objName.DOFade(0.0f, 0.5f);
				})
				.AddTo(this.gameObject);

			// With no current scene or no stored flag, isFasionItemDefault keeps its initial value
			// of true.
			Dictionary<string, object> sceneInfo = null;
			if(SceneManager.Instance.currentScene != null){
				sceneInfo = SceneManager.Instance.currentScene.info;
			}

			object param;
			if(sceneInfo != null
				&& sceneInfo.TryGetValue(PARAM_DEFAULT_IS_FASION, out param)){
				// The cast expects a bool, which is what PackSceneParam stores.
				isFasionItemDefault = (bool)param;
			}

			emptyMessageNode.SetActive(false);

			if(isFasionItemDefault){
				topBackgroundImage.texture = topBackgroundFashion;
			}else{
				topBackgroundImage.texture = topBackgroundInterior;
			}
			// The controls stay hidden until EndOfReady has wired them and opened a table.
			controlNode.SetActive(false);
			disabledGiftNode.SetActive(false);
		}

		//initState == "Pending"のため. Start()はどこでも呼ばれる
		void Start(){
			CameraMoveManager.Instance.stopCameraMove = true;

			// The first callback turns a back tap into the "TAP_BACK" event; the second lets the
			// header act only while idle.
			header.Init(
				()=>{
					fsm.SendEvent("TAP_BACK");
				},
				()=>{
					return IsIdle;
				}
			);

			// キーボードが閉じられた時にキャレットが飛ばされるのを確認する方法が不明なため
			// キーボードが閉じられたタイミングで位置を戻すことで対応
			friendScroller.OnSelect.Subscribe(OnSelectFriend).AddTo(this.gameObject);
			// Moving the caret back to 0 and forcing a label update redraws the message from its
			// start after editing ends.
			messageField.OnEndEditAsObservable().Subscribe(_ => {
				messageField.caretPosition = 0;
				messageField.ForceLabelUpdate();
			});
		}

		/// <summary>
		/// 初期化が終了するのを待つ
		/// </summary>
		protected override IEnumerator EndOfInitialize() {
			// Polls once per frame until the data managers report they are initialized.
			while(!Support.CheckDataManagersInit()) {
				yield return null;
			}

			// Both tables share one empty notice, shown whenever the table that updated has zero
			// lines.
			fashionGiftItemController.ItemContainer.onUpdateLines = (itemContainer) => {
				emptyMessageNode.SetActive(itemContainer.currentLineCount == 0);
			};
			interiorGiftItemController.ItemContainer.onUpdateLines = (itemContainer) => {
				emptyMessageNode.SetActive(itemContainer.currentLineCount == 0);
			};

			helpButton.action = (btn) => {
				// Closing the help web view returns the state machine to idle.
				PopupManager.Instance.CreateWebView(GlobalSettings.ApiEndPointUrl + HELP_PATH, () => {
					fsm.GoIdle();
				});
			};

			emptyMessageNode.SetActive(false);
		}

		/// <summary>
		/// 条件がOKになるまで待つ
		/// </summary>
		protected override IEnumerator EndOfReady() {
			// Switching tables asks for confirmation only when an item is selected, because
			// SetPresentController discards that selection.
			switchItemTypeButton.action = (btn) => {
				ShowConfirm("内容を破棄して\n切り替えますか？", () => {
					return selectedItem != null;
				}, ToggleSwitchPresentType);
			};

			selectItemButton.action = (btn) => {
				// A manual panel choice turns off automatic panel advancing until the next
				// SetPresentController call.
				isAutoActiveEnabled = false;
				ShowItem();
			};

			selectFriendButton.action = (btn) => {
				isAutoActiveEnabled = false;
				ShowFriend();
			};

			confirmButton.action = (btn) => {
				var popup = GiftConfirmPopup.ShowPopup(() => {
					// cancelAction
				});

				// A null or empty message is normalized to string.Empty before it is shown and
				// sent.
				var message = messageField.text;
				if(string.IsNullOrEmpty(message)){
					message = string.Empty;
				}

				popup.SetAction(() => {
					// Reads selectedFriend and selectedItem when OK is pressed; enableFunc below
					// keeps the button usable only while both are set.
					ExecuteSendGift(selectedFriend.Profile.userAccountId, selectedItem.OwnedItemId, message);
				});
				popup.SetInfo(selectedItem, selectedFriend, selectedFriendImage.texture, message);
			};
			confirmButton.enableFunc = () => {
				return selectedFriend != null && selectedItem != null;
			};

			friendCloseButton.action = (btn) => {
				HideFriend();
			};

			yield return new WaitUntil(()=>{
				return true;
			});

			// 条件がOKなので贈れる. 操作を出して最初の一覧を開く
			canSendGift = true;
			controlNode.SetActive(true);
			// Opening the table here also clears the item selection and runs AutoActive, which
			// shows the item panel first.
			SetPresentController(isFasionItemDefault ? (ItemTableController)fashionGiftItemController : interiorGiftItemController);
		}

		private void OnIdle(){
			// Hides the popup cover registered under this object's name whenever the idle state is
			// entered.
			PopupCover.Instance.Hide(this.name);
		}

		private void ShowConfirm(string message, System.Func<bool> termFunc, System.Action okAction){
			// プレゼントを選択している時に戻る操作をするとポップアップ表示
			if(termFunc()){
				PopupManager.Instance.CreateBasicPopup(
					message
					, new System.Action(GoIdle)
					, new BasicPopup.ButtonInfo(BasicPopup.ButtonType.CANCEL, GoIdle, true)
					, new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK_ORANGE, okAction, true)
				);
			} else {
				okAction();
			}
		}

		private void OnBack(){
			ShowConfirm("内容を破棄して\nプレゼントを中止しますか？", () => {
				// Leaving the scene is confirmed only when an item or a friend has been chosen.
				return selectedItem != null || selectedFriend != null;
			}, SceneManager.Instance.Back);
		}

		private bool OnSelectFasionItem(TabFashionItemController item) {
			OnSelectItem(item.itemId, item.ownedIdentifiedItemId, item.IsGiftRecieved);
			// Both selection handlers always return false to the table callback.
			return false;
		}

		private bool OnSelectInteriorItem(TabInteriorItemController item) {
			// An interior cell passes the first entry of its owned identified ids as the item to
			// send.
			OnSelectItem(item.GetItemId(), item.GetOwnedIdentifiedItemIds()[0], item.IsGiftRecieved);
			return false;
		}

		private void OnSelectItem(long itemId, long ownedItemId, bool isGiftRecieved) {
			var newSelectItem = new GiftItemModel(itemId, ownedItemId, isGiftRecieved);
			// An item flagged as received as a gift only opens an information popup and never
			// becomes the selection.
			if (isGiftRecieved) {
				OnSelectGiftRecievedItem(newSelectItem);
				return;
			} else {
				var popup = GiftItemSelectPopup.ShowPopup(() => {
					// cancelAction
				});

				// popupの初期化
				popup.SetAction(() => {
					// okAction
					var thumbnail = selectedItemImage.LoadDispFromItemMaster(itemId);
					var bundleUrls = new List<string>();
					if (thumbnail != null) {
						bundleUrls.Add(thumbnail);
					}
					selectedItem = newSelectItem;
					currentPresentController.ItemContainer.SetBindBundleIds(bundleUrls);
					currentPresentController.SetSelected(selectedItem.OwnedItemId);

					fadeName.OnNext(selectedItem.Item.GetItemName());
					AutoActive();
				});
				popup.SetInfo(newSelectItem);
			}
		}

		/// <summary>
		/// The OK action is empty, so this popup never changes the current selection.
		/// </summary>
		private void OnSelectGiftRecievedItem(GiftItemModel itemModel) {
			var popup = GiftRecievedItemPopup.ShowPopup(() => {
				// cancelAction
			});

			// popupの初期化
			popup.SetAction(() => {
				// okAction
			});
			popup.SetInfo(itemModel);
		}

		private void OnSelectFriend(GiftUserModel model){
			GiftFriendSelectPopup popup;
			Texture thumbnailTexture;
			// Cancelling sets popup to null, so a thumbnail that arrives later is released instead
			// of being passed to a closed popup.
			popup = GiftFriendSelectPopup.ShowPopup(() => {
				popup = null;
			});

			// vip情報取れない
			popup.SetInfo(model, null);

			texCache.Get(
				gameObject
				, model.Thumbnail.url
				, (Texture2D tex) => {
					if(popup == null){
						texCache.Release(model.Thumbnail.url);
						return;
					}

					thumbnailTexture = tex;
					popup.SetThumbnailTexture(tex);
				}
			);

			// popupの初期化
			popup.SetAction(() => {
				// The previous friend's thumbnail is released before the new friend's is taken and
				// shown in the selected-friend image.
				if(selectedFriend != null){
					texCache.Release(selectedFriend.Thumbnail.url);
				}

				texCache.Get(
					gameObject
					, model.Thumbnail.url
					, (Texture2D tex) => {
						selectedFriendImage.texture = tex;
						selectedFriendImage.enabled = true;
					}
				);
				texCache.Release(model.Thumbnail.url);
				selectedFriend = model;

				fadeName.OnNext(model.Profile.name);

				AutoActive();
			});
		}

		private void GoIdle() {
			fsm.SendEvent("IDLE");
		}

		private void ExecuteSendGift(long sendToUserId, long ownedIdentifiedItemId, string message) {
			// 次状態へのイベントはリクエストの開始で送る
			fsm.GoBusy();

			Debug.Log("プレゼント！！");

			var dao = new SendGiftDao();
			dao.Execute(
				sendToUserId,
				ownedIdentifiedItemId,
				message
				, (SendGiftResponse response)=>{
					PopupManager.Instance.ShowInfoPopup("プレゼントを送りました", () => {
						selectedFriendImage.texture = null;
						// Clears the friend, its thumbnail reference and the message so the next
						// gift starts empty.
						if(selectedFriend != null){
							texCache.Release(selectedFriend.Thumbnail.url);
						}
						selectedFriendImage.enabled = false;
						selectedFriend = null;

						messageField.text = string.Empty;

						// アイテム選択画面で複数の同一アイテムを保持していた場合に消費した数の情報のみ保持しているので一旦全て削除してから取り直す
						OwnedItemManager om = ApplicationMonoBehaviour<OwnedItemManager>.Instance;
						var list = new List<long>();
						list.Add(selectedItem.OwnedItemId);
						// selectedItem is read here before SetPresentController sets it to null,
						// so this order must stay.
						om.ConsumeIdentifyIdItem(list);

						// Reopening the same table refreshes its items and clears the item
						// selection.
						SetPresentController(currentPresentController);
						fsm.GoIdle();
					});
				}
				,(System.Exception error)=>{
					// An ApiSubnormalityException returns to idle without this screen's error
					// popup; any other error shows one first.
					if (!(error is ApiSubnormalityException)) {
						PopupManager.Instance.ShowErrorPopup("プレゼントを送れませんでした", () => {
							fsm.GoIdle();
						});
					}else{
						fsm.GoIdle();
					}
				}
			);
		}

		private void ToggleSwitchPresentType(){
			// Any controller other than the fashion one, including null, toggles to the fashion
			// table.
			if(currentPresentController == fashionGiftItemController){
				SetPresentController(interiorGiftItemController);
			}else{
				SetPresentController(fashionGiftItemController);
			}
		}

		/// <summary>
		/// Category and sub-category names passed to every table Open call.
		/// </summary>
		private string initialCategoryName = "all";
		private string initialSubCategoryName = "new";

		private bool isFasionItemDefault = true;

		private void SetPresentController(ItemTableController controller){
			// Re-enables automatic panel advancing, so after a switch or a send the screen again
			// leads the user through item, friend and message.
			isAutoActiveEnabled = true;

			if(currentPresentController != null){
				// The outgoing table drops its bound bundle ids and is closed before the new one
				// opens.
				currentPresentController.ItemContainer.SetBindBundleIds(new List<string>());
				currentPresentController.Close();
			}

			if(controller == fashionGiftItemController){
				currentPresentController = fashionGiftItemController;
				fashionGiftItemController.Open<TabFashionItemController>(
					canSendGift
					, initialCategoryName
					, initialSubCategoryName
					, (tabFashionItemController) => { return this.OnSelectFasionItem(tabFashionItemController); }
					, new FashionItemTableInfo()
				);

				topBackgroundImage.texture = topBackgroundFashion;
				// The switch button shows the sprite of the other item type, and the background
				// matches the open type.
				switchItemTypeButton.imgButton.sprite = switchItemTypeInterior;
			}else{
				currentPresentController = interiorGiftItemController;
				interiorGiftItemController.Open<TabInteriorItemController>(
					canSendGift
					, initialCategoryName
					, initialSubCategoryName
					, (tabInteriorItemController) => { return this.OnSelectInteriorItem(tabInteriorItemController); }
					, new InteriorItemTableCellController.InteriorItemTableInfo()
				);

				topBackgroundImage.texture = topBackgroundInterior;
				switchItemTypeButton.imgButton.sprite = switchItemTypeFashion;
			}

			selectedItemImage.SetSpriteImage(null);
			selectedItem = null;

			AutoActive();
		}

		private AnimationState SetupFriendListAnimation(bool isOpen){
			friendSlideAnimation.Stop();
			friendSlideAnimation.Rewind();

			// Opening plays the "GiftFriendList" clip forward from time 0 at speed 1. Closing
			// plays it backward from its end at speed 1.3, so a 0.65 s clip closes in about 0.5 s.
			var state = friendSlideAnimation["GiftFriendList"];
			if(isOpen){
				state.speed = 1.0f;
				state.time = 0;
			}else{
				state.speed = -1.3f;
				state.time = state.length;
			}

			return state;
		}

		/// <summary>
		/// Marks which panel has focus; UpdateUI and the close coroutine both read it.
		/// </summary>
		private bool isShowFriendList = false;

		private void ShowFriend(){
			isShowFriendList = true;
			friendContainer.SetActive(true);
			SetupFriendListAnimation(true);
			friendSlideAnimation.Play("GiftFriendList", PlayMode.StopAll);
			// The friend scroller loads with the same texture cache that holds the selected
			// friend's thumbnail.
			friendScroller.StartLoad(texCache);
			UpdateUI();
		}

		private void HideFriend(){
			isShowFriendList = false;
			if(friendContainer.GetActive()){
				SetupFriendListAnimation(false);
				friendSlideAnimation.Play("GiftFriendList", PlayMode.StopAll);
				// The container stays active while the reverse clip plays and is deactivated by
				// the coroutine afterwards.
				StartCoroutine(DisableFriendListOnAnimationEnd());
			}
			UpdateUI();
		}

		// animation終了を検知するタイミングがAnimationEventで動作させられないのでPolling
		private IEnumerator DisableFriendListOnAnimationEnd() {
			// The loop ends without deactivating if ShowFriend ran meanwhile. While the clip plays
			// it checks once a second, so the container can stay active up to about 1 s after the
			// clip ends.
			while(isShowFriendList == false && friendContainer.GetActive()){
				if(friendSlideAnimation.isPlaying){
					yield return new WaitForSeconds(1.0f);
				}else{
					friendContainer.SetActive(false);
					yield break;
				}
			}
		}

		private void ShowItem() {
			// The item table sits behind the friend list, so showing items means closing the list.
			HideFriend();
			UpdateUI();
		}

		private bool isAutoActiveEnabled = true;
		private void AutoActive(){
			// With auto advance off, the only automatic step is closing the friend list after a
			// choice; otherwise the UI is just refreshed.
			if(isAutoActiveEnabled == false){
				if(isShowFriendList){
					ShowItem();
				}else{
					UpdateUI();
				}
				return;
			}

			// Advances to the first missing input: item, then friend, then message, where the item
			// panel is shown and the message field focused. With all three present, the friend
			// list is closed.
			if(selectedItem == null){
				ShowItem();
			}else if(selectedFriend == null){
				ShowFriend();
			}else if(string.IsNullOrEmpty(messageField.text)){
				ShowItem();
				messageField.ActivateInputField();
			}else{
				HideFriend();
			}
		}

		private void UpdateUI() {
			var showFriend = isShowFriendList;
			// Exactly one panel counts as active: the friend list when it is open, otherwise the
			// item table.
			var showItem = showFriend == false;

			if (selectedItem == null) {
				// Index 0 is shown while the other panel is active and index 1 while this one is,
				// so with no item and the friend list open only itemGuideImage[0] is shown. Both
				// hide once a selection exists.
				itemGuideImage[0].gameObject.SetActive(showItem == false);
				itemGuideImage[1].gameObject.SetActive(showItem);
			} else {
				itemGuideImage[0].gameObject.SetActive(false);
				itemGuideImage[1].gameObject.SetActive(false);
			}

			if (selectedFriend == null) {
				friendGuideImage[0].gameObject.SetActive(showFriend == false);
				friendGuideImage[1].gameObject.SetActive(showFriend);
			} else {
				friendGuideImage[0].gameObject.SetActive(false);
				friendGuideImage[1].gameObject.SetActive(false);
			}

			// The confirm look follows the same rule as confirmButton.enableFunc: both an item and
			// a friend are required.
			if (selectedItem != null && selectedFriend != null) {
				confirmActiveImage.gameObject.SetActive(true);
				confirmDeactiveImage.gameObject.SetActive(false);
			} else {
				confirmActiveImage.gameObject.SetActive(false);
				confirmDeactiveImage.gameObject.SetActive(true);
			}

			// item入力欄・友達入力欄の色や見た目の変更

			if(showItem){
				sendItemLabelBackgroundImage.sprite = labelBackgroundActive;
				sendToLabelBackgroundImage.sprite = labelBackgroundInActive;

				sendItemDispBackgroundImage.enabled = true;
				sendToDispBackgroundImage.enabled = false;
			}else{
				sendItemLabelBackgroundImage.sprite = labelBackgroundInActive;
				sendToLabelBackgroundImage.sprite = labelBackgroundActive;
				sendItemDispBackgroundImage.enabled = false;
				sendToDispBackgroundImage.enabled = true;
			}
		}

		void OnDestroy() {
			// Clears every texture the cache still holds when the screen is destroyed.
			texCache.ClearAll();
		}

		/// <summary>
		/// シーン遷移時に渡すパラメータを詰める
		/// </summary>
		public static Dictionary<string, object> PackSceneParam(Dictionary<string, object> sceneParams, bool isFasionItem){
			// Writes into the caller's dictionary and returns that same dictionary, so it must not
			// be null.
			sceneParams[PARAM_DEFAULT_IS_FASION] = isFasionItem;
			return sceneParams;
		}
	}
}
