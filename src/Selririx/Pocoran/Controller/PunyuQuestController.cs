/*
 * Runs a field quest character as a singleton that Initialize loads from Resources. Start
 * downloads the current quest, looks up its required garden item and spawns the character and UI
 * only when there is a quest or a pending automatic thanks run. Tapping the character or its
 * speech bubble walks the player near it, then plays queued dialogue lines one tap at a time.
 * After that it either ends the run (auto thanks) or opens a quest detail popup that leads to the
 * garden edit scene or the shop confirm popup. The flags playerMove, messagePlay, autoPlayStart
 * and isPlay pick which Update step runs, and FinishPunyu resets them.
 */
namespace Selririx.Pocoran.Controller {
    using DG.Tweening;
    using Selririx.Framework;
    using Selririx.Pocoran.Brains;
    using Selririx.Pocoran.Common;
    using Selririx.Pocoran.Controllers;
    using Selririx.Pocoran.Controllers.Common;
    using Selririx.Pocoran.Dao;
    using Selririx.Pocoran.Manager;
    using Selririx.Pocoran.Managers;
    using Selririx.Pocoran.Managers.Outing;
    using Selririx.Pocoran.Model;
    using Selririx.Pocoran.Models;
    using Selririx.Pocoran.Models.GardenShop;
    using Selririx.Pocoran.Utils;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UniRx;
    using UniRx.Triggers;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class PunyuQuestController : MonoBehaviour {
        /// <summary>
        /// Backing field for Instance; only Initialize sets it and only Shutdown clears it.
        /// </summary>
        private static PunyuQuestController instance;
        /// <summary>
        /// Main quest lines. In every text array, EnqueueMessage replaces &lt;item&gt;,
        /// &lt;item_ct&gt; and &lt;nl&gt;.
        /// </summary>
        public string[] messageArray;
        /// <summary>
        /// OpenQuestWindow uses index 0 when HasPutItem is true and index 1 otherwise, and reads it
        /// only when there are at least two entries.
        /// </summary>
        public string[] nextTextArray;
        /// <summary>
        /// Index 0 is the missing material or stock message and index 1 is the low level message
        /// with a &lt;level&gt; placeholder; SetupShopButton picks between them.
        /// </summary>
        public string[] shopTextArray;
        public string[] firstTextArray;
        public string[] thunksTextArray;
        public string[] completeTextArray;
        public string[] tutorialTextArray;
        /// <summary>
        /// GetHintData matches these entries on quest id, and the first match wins.
        /// </summary>
        public PunyuQuestHintData[] hintArray;
        public GameObject prefabPunyu;
        public GameObject prefabUi;
        public int debugHintIndex;
        public float hintDispWaitSec = 1f;
        public float autoPlayWaitSec = 0.8f;
        /// <summary>
        /// Local position of the character, target of the player walk and the camera pan.
        /// SetupAutoPlayCamera also copies its x and y to the main camera.
        /// </summary>
        public Vector3 posPunyu = new Vector3(52.5f, -31.3f, 0f);
        /// <summary>
        /// Squared distance, so 4 means within 2 units. A player at (54, -31.3, 0) is 1.5 away,
        /// 2.25 squared, so counts as near.
        /// </summary>
        public float nearPunyuDistanceSqr = 4f;
        public Vector3 posMessageRoot = new Vector3(0f, 200f, 0f);
        public Vector3 offsetQuestWindow = new Vector3(0f, 180f, 0f);
        public Vector3 offsetFukidashi = new Vector3(0f, 2f, 0f);
        public Vector3 offsetAutoPlay = new Vector3(1.2f, -0.4f, 0f);
        public long debugItemId = 400005L;
        private GameObject rootUi;
        private GameObject rootMessage;
        private GameObject rootShopMessage;
        private GameObject rootFukidashi;
        private Text textMessage;
        /// <summary>
        /// CreateMessage clears and refills this queue at the start of every dialogue.
        /// </summary>
        private Queue<string> messageQueue = new Queue<string>();
        private SkeletonAnimation skelPunyu;
        private Tweener punchTweener;
        private Tweener cameraTweener;
        /// <summary>
        /// Captured when the character is created so FinishPunyu can restore it after the looping
        /// talk animation.
        /// </summary>
        private string defaultPunyuAnim;
        private bool messagePlay;
        private bool messageFinish;
        private bool playerMove;
        private bool autoPlayStart;
        private bool isPlay;
        private CameraMoveManager cameraMove;
        private OutingPlayerController outingPlayer;
        private QuestModel currentQuest;
        private ItemModel questItem;
        private OwnedGardenItem putItem;
        private GardenShopItem shopItem;
        /// <summary>
        /// Set from the quest item in SetupPutItem; it stays 0 when the quest has no item.
        /// </summary>
        private long putItemId;
        private QuestDetailPopupController popupQuest;
        private GardenShopConfirmPopupController popupShop;
        private GameObject objShopMessage;
        private Animator animShopMessage;
        private bool animTapErase;
        /// <summary>
        /// Kept in a field because the buy button handler reads it at click time, not when the
        /// handler is wired.
        /// </summary>
        private bool notEnoughLevel;

        public static PunyuQuestController Instance {
            get { return instance; }
        }

        /// <summary>
        /// Idempotent. The camera is placed before the instance's Start runs, so an auto thanks run
        /// begins already looking at the character.
        /// </summary>
        public static void Initialize() {
            if (instance == null) {
                instance = Instantiate(Resources.Load<PunyuQuestController>("Outing/PunyuQuest"));
                instance.SetupAutoPlayCamera();
            }
        }

        /// <summary>
        /// Closes any open popups through ForceFinish and then clears only the static reference;
        /// this method does not destroy the GameObject.
        /// </summary>
        public static void Shutdown() {
            if (instance != null) {
                instance.ForceFinish();
                instance = null;
            }
        }

        public bool IsPlay {
            get { return isPlay; }
        }

        private void Awake() {
        }

        private void Start() {
            StartCoroutine(InitQuest());
        }

        /// <summary>
        /// While an auto run is pending, UpdateAutoPlay swallows the whole frame. Otherwise walking
        /// takes priority over dialogue, and the shop message is updated every frame.
        /// </summary>
        private void Update() {
            if (UpdateAutoPlay()) {
                return;
            }

            if (playerMove) {
                UpdatePlayerMove();
            } else if (messagePlay) {
                UpdateMessage();
            }
            UpdateShopMessage();
        }

        private IEnumerator InitQuest() {
            // During this tutorial step the controller hides itself and never downloads a quest.
            if (Tutorial.Is(101L)) {
                gameObject.SetActive(false);
                yield break;
            }

            PunyuQuestModel data = null;
            bool wait = true;

            PunyuQuestModelDao dao = new PunyuQuestModelDao();
            dao.Download(model => {
                data = model;
                wait = false;
            }, error => {
                Debug.LogError("PunyuQuestModelDao.Download error");
                wait = false;
            });
            yield return new WaitUntil(() => !wait);

            autoPlayStart = PunyuQuestRecord.Instance.ThunksAutoFlag;

            // A requiredItemId of 0 means no quest. currentQuest is assigned only in this branch,
            // so it stays null when the download failed.
            if (data != null && data.requiredItemId != 0) {
                questItem = ApplicationMonoBehaviour<ServerMasterManager>.Instance.Garden.Find(dt => dt.GetItemId() == data.requiredItemId);
                if (questItem != null) {
                    SetupPutItem();
                }
                currentQuest = data.quest;
            }

            // CreatePunyu must run before CreateUi, because InitFukidashi places the bubble
            // relative to skelPunyu.
            if (currentQuest != null || autoPlayStart) {
                CreatePunyu();
                CreateUi();
            } else {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Returns true on every frame while autoPlayStart is set, which blocks the other Update
        /// steps. Once the OutingBrain reports idle, it caches the camera and player, starts the
        /// auto run once and clears the flag.
        /// </summary>
        private bool UpdateAutoPlay() {
            if (autoPlayStart) {
                if (SingletonMonoBehaviour<OutingBrain>.Instance.IsIdle) {
                    cameraMove = FindObjectOfType<CameraMoveManager>();
                    OutingPlayerManager mamager = FindObjectOfType<OutingPlayerManager>();
                    outingPlayer = mamager.PlayerController;
                    StartCoroutine(StartAutoPlay());
                    autoPlayStart = false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// After the configured delay, re-enables the three camera components that
        /// SetupAutoPlayCamera turned off, then starts the normal approach and dialogue flow.
        /// </summary>
        private IEnumerator StartAutoPlay() {
            yield return new WaitForSeconds(autoPlayWaitSec);
            cameraMove.ProCamera2D.enabled = true;
            cameraMove.PlayerCamera.enabled = true;
            cameraMove.FocusCamera.enabled = true;
            StartPunyu();
        }

        /// <summary>
        /// With the default values, (52.5, -31.3, 0) + (1.2, -0.4, 0) gives (53.7, -31.7, 0).
        /// </summary>
        public Vector3 GetAutoPlayPos() {
            return posPunyu + offsetAutoPlay;
        }

        /// <summary>
        /// Only for a pending auto thanks run: disables camera following and snaps the main camera
        /// onto the character, keeping its own z.
        /// </summary>
        private void SetupAutoPlayCamera() {
            if (PunyuQuestRecord.Instance.ThunksAutoFlag) {
                cameraMove = FindObjectOfType<CameraMoveManager>();
                cameraMove.ProCamera2D.enabled = false;
                cameraMove.PlayerCamera.enabled = false;
                cameraMove.FocusCamera.enabled = false;
                Vector3 pos = Camera.main.transform.position;
                pos.x = posPunyu.x;
                pos.y = posPunyu.y;
                Camera.main.transform.position = pos;
            }
        }

        /// <summary>
        /// Instantiates the UI prefab under this object and then reparents the message and bubble
        /// roots onto scene canvases.
        /// </summary>
        private void CreateUi() {
            rootUi = Instantiate(prefabUi);
            Transform tr = rootUi.transform;
            tr.SetParent(transform, false);

            rootMessage = tr.FindChild("RootMessage").gameObject;
            rootShopMessage = tr.FindChild("ShopMessage").gameObject;
            rootFukidashi = tr.FindChild("RootFukidashi").gameObject;

            InitMessage();
            InitFukidashi();

            // The shop message root stays inactive as a template. SetupShopMessage clones it, so
            // each clone starts inactive, which ShowShopMessage relies on.
            rootShopMessage.SetActive(false);
        }

        private void CreatePunyu() {
            GameObject obj = Instantiate(prefabPunyu);
            obj.transform.SetParent(transform, false);
            obj.transform.localPosition = posPunyu;

            // Taps on the character are ignored unless the OutingBrain is idle.
            obj.AddComponent<ObservablePointerClickTrigger>()
                .OnPointerClickAsObservable()
                .Where(_ => SingletonMonoBehaviour<OutingBrain>.Instance.IsIdle)
                .Subscribe(_ => {
                    SelectPunyu();
                });

            MeshRenderer mr = obj.GetComponent<MeshRenderer>();
            // Sorting follows height. The default position gives -(-31.3) * 100 + 0 = 3130, so
            // lower objects draw on top.
            mr.sortingOrder = (int)(-posPunyu.y * 100f + posPunyu.z);

            skelPunyu = obj.GetComponent<SkeletonAnimation>();
            defaultPunyuAnim = skelPunyu.AnimationName;
        }

        /// <summary>
        /// A new punch scale starts only when none is playing. A quest run starts only when none is
        /// active and a quest exists, but every tap is still reported by PostClick.
        /// </summary>
        private void SelectPunyu() {
            if (punchTweener == null || !punchTweener.IsPlaying()) {
                punchTweener = skelPunyu.transform.DOPunchScale(new Vector3(0.05f, 0.05f), 0.5f);
            }
            if (!isPlay && currentQuest != null) {
                StartPunyu();
            }
            PostClick();
        }

        /// <summary>
        /// When the player is already near, dialogue starts at once. Otherwise the brain goes idle
        /// and the player walks, and playerMove is set only when MoveToSync accepted the move.
        /// </summary>
        private void StartPunyu() {
            cameraMove = FindObjectOfType<CameraMoveManager>();
            OutingPlayerManager mamager = FindObjectOfType<OutingPlayerManager>();
            outingPlayer = mamager.PlayerController;

            if (CheckPunyuNear()) {
                StartCoroutine(StartMessage());
            } else {
                SingletonMonoBehaviour<OutingBrain>.Instance.fsm.Idle();
                if (outingPlayer.MoveToSync(posPunyu)) {
                    playerMove = true;
                }
            }
        }

        /// <summary>
        /// Restores the idle animation and the bubble, drops popup references and clears the thanks
        /// flag. The camera unlock and the brain's return to idle are deferred to the next frame.
        /// </summary>
        private void FinishPunyu() {
            outingPlayer.StopMoving();
            skelPunyu.SetAnimation(defaultPunyuAnim, true, null);
            rootFukidashi.SetActive(true);
            popupQuest = null;
            popupShop = null;
            PunyuQuestRecord.Instance.SetThunksFlag(false);
            isPlay = false;
            Observable.NextFrame().Subscribe(_ => {
                cameraMove.stopCameraMove = false;
                SingletonMonoBehaviour<OutingBrain>.Instance.fsm.GoIdle();
            });
        }

        /// <summary>
        /// Only closes popups and clears isPlay; it does not touch the camera, the brain or the
        /// player.
        /// </summary>
        public void ForceFinish() {
            if (popupQuest != null) {
                popupQuest.Close();
                popupQuest = null;
            }
            if (popupShop != null) {
                popupShop.Close();
                popupShop = null;
            }
            isPlay = false;
        }

        private bool CheckPunyuNear() {
            // sqrMagnitude also includes the z difference.
            float distance = (outingPlayer.CurrentPosition - posPunyu).sqrMagnitude;
            return (distance <= nearPunyuDistanceSqr);
        }

        /// <summary>
        /// Proximity is tested only while the player is moving; reaching the range ends the walk
        /// and starts the dialogue.
        /// </summary>
        private void UpdatePlayerMove() {
            if (outingPlayer.IsMoving) {
                if (CheckPunyuNear()) {
                    playerMove = false;
                    StartCoroutine(StartMessage());
                }
            }
        }

        /// <summary>
        /// Without a quest item the bubble is left as it came from the prefab. It is moved onto the
        /// world space canvas named "Low" (onto its first child when it has one) and placed above
        /// the character.
        /// </summary>
        private void InitFukidashi() {
            if (questItem == null) {
                return;
            }

            Canvas targetCanvas = null;
            Canvas[] canvases = FindObjectsOfType<Canvas>();
            for (int i = 0, n = canvases.Length; i < n; i++) {
                Canvas canvas = canvases[i];
                if (canvas.renderMode == RenderMode.WorldSpace && canvas.name == "Low") {
                    targetCanvas = canvas;
                    break;
                }
            }
            if (targetCanvas != null) {
                Transform targetTransform = targetCanvas.transform.childCount <= 0 ? targetCanvas.transform : targetCanvas.transform.GetChild(0);
                rootFukidashi.transform.SetParent(targetTransform, false);
            }
            // Set after reparenting and in world space, so the offset is applied relative to the
            // character's world position.
            rootFukidashi.transform.position = skelPunyu.transform.position + offsetFukidashi;
            rootFukidashi.SetActive(true);

            // The window and the owned marker stay hidden until the item image has loaded.
            Image image_window = rootFukidashi.transform.GetChild(0).GetComponent<Image>();
            image_window.enabled = false;
            GameObject have_item = image_window.transform.FindChild("ItemHave").gameObject;
            have_item.SetActive(false);

            // アイテム画像読み込み
            UIImageItem image_item = rootFukidashi.GetComponentInChildren<UIImageItem>();
            if (image_item != null) {
                // After loading: shows the window, shows the owned marker only when an unused copy
                // is owned, and hides the bubble again during an auto thanks run.
                image_item.LoadFromAssetBundle(questItem.GetDispBundleId(), false, () => {
                    image_window.enabled = true;
                    have_item.SetActive(putItem != null);
                    if (PunyuQuestRecord.Instance.ThunksAutoFlag) {
                        rootFukidashi.SetActive(false);
                    }
                });
            }

            // The click binding is optional, and it is released along with rootFukidashi.
            Button bt = rootFukidashi.GetComponent<Button>();
            if(bt == null) {
                return;
            }
            bt.OnClickAsObservable()
                .Where(_ => SingletonMonoBehaviour<OutingBrain>.Instance.IsIdle)
                .Subscribe(_ => {
                    SelectFukidashi();
                }).AddTo(rootFukidashi);
        }

        /// <summary>
        /// Same as tapping the character, and during the new field tutorial it also removes the
        /// pointing fingers.
        /// </summary>
        public void SelectFukidashi() {
            SelectPunyu();
            // チュートリアル進行
            if (Tutorial.IsNewFieldTutorial()) {
                SingletonMonoBehaviour<TutorialFingerManager>.Instance.DestroyFingers();
            }
        }

        /// <summary>
        /// Moves the message root under the first canvas on layer 5 whose parent is named
        /// "UICanvas" (or under that canvas's first child), then hides it until StartMessage.
        /// </summary>
        private void InitMessage() {
            Canvas targetCanvas = null;
            Canvas[] canvases = FindObjectsOfType<Canvas>();
            for (int i = 0, n = canvases.Length; i < n; i++) {
                Canvas canvas = canvases[i];
                if (canvas.gameObject.layer == 5 && canvas.transform.parent.name == "UICanvas") {
                    targetCanvas = canvas;
                    break;
                }
            }
            if (targetCanvas != null) {
                Transform targetTransform = targetCanvas.transform.childCount <= 0 ? targetCanvas.transform : targetCanvas.transform.GetChild(0);
                rootMessage.transform.SetParent(targetTransform, false);
            }
            textMessage = rootMessage.GetComponentInChildren<Text>();
            rootMessage.SetActive(false);
        }

        /// <summary>
        /// Pans the camera to the character unless a focus is already active. It stops the player,
        /// locks the camera, makes the brain busy and marks the run active, then waits for the pan
        /// before showing text.
        /// </summary>
        private IEnumerator StartMessage() {
            if (cameraMove != null) {
                if (cameraMove.FocusCamera == null || !cameraMove.FocusCamera.isFocus) {
                    cameraMove.PlayerCamera.Stop();
                    cameraTweener = cameraMove.Move(posPunyu, 1f);
                }
            }
            outingPlayer.StopMoving();
            cameraMove.stopCameraMove = true;
            SingletonMonoBehaviour<OutingBrain>.Instance.fsm.GoBusy();
            isPlay = true;
            if (cameraTweener != null) {
                while (cameraTweener != null && cameraTweener.IsPlaying()) {
                    yield return null;
                }
                cameraTweener = null;
            }

            rootMessage.GetComponent<RectTransform>().localPosition = posMessageRoot;
            rootMessage.SetActive(true);
            CreateMessage();
            if (PlayMessage()) {
                // Loops while the dialogue is open; FinishPunyu restores defaultPunyuAnim.
                skelPunyu.SetAnimation("Loading_walk", true);
            } else {
                FinishMessage();
            }

            if (questItem != null) {
                PunyuQuestRecord.Instance.ContractQuest(questItem.GetItemName());
            }
            rootFukidashi.SetActive(false);

            // Set last, so UpdateMessage only starts handling taps after the pan and the first
            // line have begun.
            messagePlay = true;
        }

        /// <summary>
        /// With the thanks flag set, the thanks lines are queued first. Then either the tutorial
        /// lines are queued once, with the flag cleared, or the completion lines when no quest
        /// remains. firstTextArray is used only when that block queued nothing, and the main lines
        /// are added unless it is an auto run. For example, two thanks lines, no tutorial and an
        /// existing quest give the thanks lines followed by messageArray.
        /// </summary>
        private void CreateMessage() {
            messageQueue.Clear();
            bool hasThunks = true;
            if (PunyuQuestRecord.Instance.ThunksFlag) {
                if (thunksTextArray != null && thunksTextArray.Length > 0) {
                    EnqueueMessage(thunksTextArray);
                }
                if (PunyuQuestRecord.Instance.TutorialFinish) {
                    EnqueueMessage(tutorialTextArray);
                    PunyuQuestRecord.Instance.TutorialFinish = false;
                } else if (currentQuest == null) {
                    EnqueueMessage(completeTextArray);
                }
                hasThunks = (messageQueue.Count == 0);
            }
            if (hasThunks) {
                EnqueueMessage(firstTextArray);
            }
            if (!PunyuQuestRecord.Instance.ThunksAutoFlag) {
                EnqueueMessage(messageArray);
            }
        }

        /// <summary>
        /// &lt;item&gt; becomes the quest item name, or an empty string without an item, and the
        /// line is then passed to QuestStateController.GetInsertNewLineToName. &lt;item_ct&gt;
        /// becomes the recorded contract item name and &lt;nl&gt; becomes a platform newline.
        /// </summary>
        private void EnqueueMessage(string[] array) {
            for (int i = 0, n = array.Length; i < n; i++) {
                string text = array[i];
                if (text.Contains("<item>")) {
                    text = text.Replace("<item>", questItem == null ? string.Empty : questItem.GetItemName());
                    text = QuestStateController.GetInsertNewLineToName(text);
                }
                text = text.Replace("<item_ct>", PunyuQuestRecord.Instance.ContractItemName);
                text = text.Replace("<nl>", Environment.NewLine);
                messageQueue.Enqueue(text);
            }
        }

        /// <summary>
        /// Returns false when nothing is left, which callers treat as the end of the dialogue.
        /// </summary>
        private bool PlayMessage() {
            if (!messageQueue.IsNullOrEmpty()) {
                PlayMessage(messageQueue.Dequeue());
                return true;
            }
            return false;
        }

        /// <summary>
        /// Types the line over one second. DOKill(false) stops the previous tween without
        /// completing it, so its OnComplete does not mark the new line finished.
        /// </summary>
        private void PlayMessage(string msg) {
            messageFinish = false;
            textMessage.text = string.Empty;
            textMessage.DOKill(false);
            textMessage.DOText(msg, 1f).OnComplete(FinishMessage);
        }

        private void FinishMessage() {
            messageFinish = true;
        }

        /// <summary>
        /// Taps are accepted only after the current line has fully typed. When the queue is empty,
        /// the dialogue ends an auto run or moves on to the quest window.
        /// </summary>
        private void UpdateMessage() {
            if (messageFinish && Input.GetMouseButtonDown(0)) {
                if (!PlayMessage()) {
                    rootMessage.SetActive(false);
                    messagePlay = false;
                    if (PunyuQuestRecord.Instance.ThunksAutoFlag) {
                        FinishPunyu();
                    } else {
                        SetupQuestWindow();
                    }
                }
            }
        }

        /// <summary>
        /// Takes the first owned garden item with this id that is not yet used; putItem is null
        /// when none is owned.
        /// </summary>
        private void SetupPutItem() {
            putItemId = questItem.GetItemId();

            List<OwnedGardenItem> putItemList = ApplicationMonoBehaviour<UserDataManager>.Instance.GetGardenItem();
            putItem = putItemList.Find(itm => itm.itemId == putItemId && !itm.Used());
        }

        /// <summary>
        /// When no copy is owned, it asks the server time and takes the first showcase in period,
        /// then the shop entry with this id. The window opens whether or not the time request
        /// succeeds.
        /// </summary>
        private void SetupQuestWindow() {
            if (putItem == null) {
                ApplicationMonoBehaviour<DateTimeManager>.Instance.GetTime(now => {
                    GardenShopItemShowcase showcase = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetGardenItemShowcase().Find(s => s.IsPeriod(now));
                    if (showcase != null && showcase.shopItems != null) {
                        shopItem = showcase.shopItems.FirstOrDefault(itm => itm.itemId == putItemId);
                    }
                    OpenQuestWindow();
                }, error => {
                    OpenQuestWindow();
                });
            } else {
                OpenQuestWindow();
            }
        }

        private void OpenQuestWindow() {
            QuestManager context = FindObjectOfType<QuestManager>();
            // The prefab path is the QuestManager's detail popup path with "Punyu" appended.
            QuestDetailPopupController popup_prefab = Resources.Load<QuestDetailPopupController>(context.POPUP_DETAIL_PATH + "Punyu");
            QuestDetailPopupController popup = SingletonMonoBehaviour<PopupManager>.Instance.Create(popup_prefab);
            popup.transform.localPosition = offsetQuestWindow;
            if (nextTextArray != null && nextTextArray.Length >= 2) {
                popup.textNextMessage.text = (HasPutItem() ? nextTextArray[0] : nextTextArray[1]);
            }
            popupQuest = popup;
            // Closing goes on to the garden or the shop, and cancelling ends the run.
            popupQuest.SetInfo(currentQuest, CloseQuestWindow, CancelQuestWindow);
        }

        /// <summary>
        /// True when a shop entry was found whose IsStock() is false, or when an owned unused copy
        /// with this id exists.
        /// </summary>
        private bool HasPutItem() {
            if (shopItem != null && !shopItem.IsStock()) {
                return true;
            }
            return (putItem != null && putItem.itemId == putItemId);
        }

        private void CloseQuestWindow() {
            if (HasPutItem()) {
                MoveGarden();
            } else {
                SetupShopWindow();
            }
        }

        private void CancelQuestWindow() {
            FinishPunyu();
        }

        /// <summary>
        /// When the shop confirm popup is created, this wires its buttons, keeps it so ForceFinish
        /// can close it and starts the hint message.
        /// </summary>
        private void SetupShopWindow() {
            SingletonMonoBehaviour<OutingBrain>.Instance.outingShopController.ShowGarden(putItemId, PurchaseComplete, PurchaseCancel, PurchaseError, (popup) => {
                SetupShopButton(popup);
                popupShop = popup;
                StartCoroutine(SetupShopMessage());
            });
        }

        /// <summary>
        /// When the requirement is not buyable, each material button whose paired requirement is
        /// not buyable shows message 0. Pairing is by index and stops at the shorter list: three
        /// buttons with two requirements check only two. If a requirement fails or the level is too
        /// low, the buy button's listeners are replaced by the explanation message and the button
        /// is kept enabled.
        /// </summary>
        private void SetupShopButton(GardenShopConfirmPopupController popup) {
            bool noStock = false;
            if (!popup.info.requirement.IsBuyable()) {
                for (int i = 0, n = popup.materials.Length; i < n; i++) {
                    if (i >= popup.info.requirement.requiredItems.Count) {
                        break;
                    }
                    if (!popup.info.requirement.requiredItems[i].IsBuyable()) {
                        popup.materials[i].btn.OnClickAsObservable()
                            .Subscribe(_ => {
                                ShowShopMessage(shopTextArray[0]);
                            }).AddTo(popup.gameObject);
                    }
                }
                noStock = true;
            }
            notEnoughLevel = !popup.info.IsLevelEnough();
            if (notEnoughLevel || noStock) {
                popup.buttons[0].onClick.RemoveAllListeners();
                popup.buttons[0].OnClickAsObservable()
                    .Subscribe(_ => {
                        // The low level message takes priority over the stock message.
                        string text = shopTextArray[notEnoughLevel ? 1 : 0].Replace("<level>", popup.info.GetRequiremntLevel().ToString());
                        ShowShopMessage(text);
                    }).AddTo(popup.gameObject);
                popup.buttons[0].enabled = true;
            }
        }

        /// <summary>
        /// Reloads ownership so that MoveGarden sees the newly bought copy.
        /// </summary>
        private void PurchaseComplete() {
            // アイテム購入完了時ローカルに格納されているデータを再度参照する
            List<OwnedGardenItem> putItemList = ApplicationMonoBehaviour<UserDataManager>.Instance.GetGardenItem();
            putItem = putItemList.Find(itm => itm.itemId == putItemId && !itm.Used());

            MoveGarden();
        }

        private void PurchaseCancel() {
            FinishPunyu();
        }

        private void PurchaseError() {
            Debug.LogError("PurchaseError. putItem = " + putItemId);
            FinishPunyu();
        }

        /// <summary>
        /// Clones the hidden template under the shop popup. objShopMessage is assigned only after
        /// the hint delay when a hint exists, so button messages requested before then are ignored.
        /// </summary>
        private IEnumerator SetupShopMessage() {
            GameObject obj = Instantiate(rootShopMessage);
            obj.transform.SetParent(popupShop.transform, false);

            // currentQuest must be set here, because its Id selects the hint.
            PunyuQuestHintData hint = GetHintData(currentQuest.Id);
            if (hint != null) {
                yield return new WaitForSeconds(hintDispWaitSec);
                objShopMessage = obj;
                ShowShopMessage(hint.text, true);
            } else {
                objShopMessage = obj;
            }
        }

        private PunyuQuestHintData GetHintData(long quest_id) {
            for (int i = 0, n = hintArray.Length; i < n; i++) {
                if (hintArray[i].id == quest_id) {
                    return hintArray[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Does nothing while a message is already visible or before the clone exists. A
        /// tap-to-erase message is shown fully with its animator off; other messages run the "Play"
        /// state and are hidden by UpdateShopMessage.
        /// </summary>
        private void ShowShopMessage(string text, bool tap_erase = false) {
            if (objShopMessage && !objShopMessage.activeSelf) {
                objShopMessage.SetActive(true);
                Text text_message = objShopMessage.GetComponentInChildren<Text>();
                text_message.text = text;
                animShopMessage = objShopMessage.GetComponent<Animator>();
                // タップするまで表示
                if (tap_erase) {
                    objShopMessage.GetComponent<CanvasGroup>().alpha = 1f;
                    animShopMessage.enabled = false;
                } else {
                    animShopMessage.enabled = true;
                    animShopMessage.Play("Play");
                }
                animTapErase = tap_erase;
            }
        }

        /// <summary>
        /// A tap runs the "Erase" state for a tap-to-erase message. Once the animator's layer 0
        /// state reaches normalizedTime 1, the clone is hidden and can be shown again.
        /// </summary>
        private void UpdateShopMessage() {
            if(animTapErase) {
                if (Input.GetMouseButtonDown(0)) {
                    animShopMessage.enabled = true;
                    animShopMessage.Play("Erase");
                    animTapErase = false;
                }
            } else if (animShopMessage != null) {
                if (animShopMessage.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1) {
                    objShopMessage.SetActive(false);
                    animShopMessage = null;
                }
            }
        }

        /// <summary>
        /// Opens garden edit with the owned item's id and item id and the shop flag. During the new
        /// field tutorial it loads the plain garden scene without options, and with no owned item
        /// it just ends the run.
        /// </summary>
        private void MoveGarden() {
            if (putItem != null) {
                SceneManager.SceneName sceneName = SceneManager.SceneName.GardenEdit;
                Dictionary<string, object> opts = new Dictionary<string, object>();
                if (Tutorial.IsNewFieldTutorial()) {
                    sceneName = SceneManager.SceneName.Garden;
                } else {
                    opts["id"] = putItem.id;
                    opts["itemId"] = putItem.itemId;
                    opts["shop"] = true;
                }
                ApplicationMonoBehaviour<SceneManager>.Instance.Load(sceneName, opts);
            } else {
                FinishPunyu();
            }
        }

        /// <summary>
        /// Sends a beacon request with the quest command, only while both the access token and the
        /// refresh token are alive. Any exception is logged instead of interrupting the tap.
        /// </summary>
        private void PostClick() {
            try {
                DateTime unixTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                // Prefers the managed server time when the DateTimeManager is initialised and
                // falls back to the device UTC clock otherwise.
                DateTime currentTime = ApplicationMonoBehaviour<DateTimeManager>.Instance.IsInit() ? ApplicationMonoBehaviour<DateTimeManager>.Instance.GetManagedTime().ToUniversalTime() : DateTime.UtcNow;

                GetAccessTokenResponse accToken = UserSettings.GetAccessToken();
                RefreshAccessTokenResponse refToken = UserSettings.GetRefreshToken();
                if (accToken != null && accToken.Alive() && (refToken != null && refToken.Alive())) {
                    // Unix seconds via integer division; 1500000000123 ms becomes 1500000000.
                    var header = APIManager.CreateCommonHeader((long)(currentTime - unixTime).TotalMilliseconds / 1000);
                    header["Authorization"] = string.Format("{0} {1}", accToken.token_type, refToken.access_token);
                    string url = GlobalSettings.ApiEndPointUrl + "/api/users/@me/beacon" + "?command=punyuquest";
                    var todo = UniRx.ObservableWWW.GetWWW(url, header);
                    Observable.ThrottleFirst(todo, TimeSpan.FromSeconds(5.0))
                        .Subscribe(successCallback => {
                        });
                }
            } catch (Exception e) {
                Debug.Log(e.StackTrace);
            }

        }
    }
}
