/*
 * Shows a paged popup of the player's flower seeds for one flower bed, so a seed can be sown by
 * tapping or dragging a seed button. Init stores the bed and starts InnerInit. InnerInit loads and
 * filters the seeds, computes the page count, binds the visible page through SetSeedButon, and
 * wires the arrow buttons and flick gestures to Slide. Slide tweens the container off screen, then
 * OnCompleteSlide rebinds the new page and tweens it back in, while isContainerMoving blocks
 * input. After a flick, flickAfterInvalidSec gives a short cooldown during which taps, drags and
 * outside clicks are ignored.
 */
using Selririx.Framework;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Triggers;
using DG.Tweening;

using UniRx;
using UniRx.Triggers;
using Selririx.Pocoran.Manager;

namespace Selririx.Pocoran.Controller
{
    public class KadanPopup : UIMonoBehaviour
    {
        /// <summary>
        /// Minimum horizontal flick speed, compared against the absolute x velocity in OnFlick;
        /// slower flicks do not change the page.
        /// </summary>
        private const float FLICK_THRESHOLD_VELOCITY = 100.0f;

        public List<OwnedFlowerSeed> ownedSeedList = new List<OwnedFlowerSeed>();
        public ArrowObjectController arrowItem;
        public List<SeedButton> seedButtonList;
        public UIImageButton left;
        public UIImageButton right;
        public RectTransform container;
        public GameObject bgPanel;
        public SoundManager openSound;
        public bool isInit;
        /// <summary>
        /// Used only for the page count; the per-page range in SetSeedButon uses
        /// seedButtonList.Count, so the page count only matches the shown pages when the list holds
        /// this many buttons.
        /// </summary>
        private static readonly int MAX_BUTTON_COUNT = 6;
        private static readonly float ANIMATION_DURATION = 0.2f; //アニメーション時間
        private int currentPage;  //現在表示しているページ
        private int totalPageCount; //総ページ数
        private bool isContainerMoving; //花壇の移動中かどうか
        private bool showItemArrow; // 矢印を表示させるか
        private Kadan selectedKadan = null; // 花壇のデータ
        /// <summary>
        /// Latches true the first time a drag reaches this popup's own bed; from then on, drags sow
        /// into whichever bed is touched.
        /// </summary>
        private bool isTouchOriginal = false; // 自分で初めから選択したもの
        /// <summary>
        /// Seconds left in the post-flick cooldown; FixedUpdate counts it down and
        /// IsFlickAfterInvalid checks it.
        /// </summary>
        private float flickAfterInvalidSec = 0f; // フリック誤認対策

        private readonly Subject<SeedButton> onDrag = new Subject<SeedButton>();
        private readonly CompositeDisposable seedButtonDisposables = new CompositeDisposable(); // 種ボタンの購読

        public Kadan SelectedKadan
        {
            get
            {
                return this.selectedKadan;
            }
        }

        public IObservable<SeedButton> OnDragButtonObservable
        {
            get
            {
                return this.onDrag.AsObservable();
            }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void Init(Kadan kadan)
        {
            this.selectedKadan = kadan;
            // Ties the page subscriptions to the popup, so they are disposed when it is destroyed;
            // SetSeedButon clears them for each new page.
            this.seedButtonDisposables.AddTo(this.gameObject);
            StartCoroutine(InnerInit());
        }

        private IEnumerator InnerInit()
        {
            //全データ取得
            this.ownedSeedList = UserDataManager.Instance.GetFlowerSeed();
            yield return null;
            // Seeds with zero quantity are dropped, so only usable seeds get buttons.
            this.ownedSeedList = this.ownedSeedList.FindAll(
                (OwnedFlowerSeed eachseed) =>
            {
                return eachseed.quantity != 0;
            });

            // With nothing to sow, the popup alerts, restores the visitors and destroys itself;
            // Destroy takes effect at the end of the frame, so the rest of this coroutine still
            // runs.
            if (this.ownedSeedList.Count == 0)
            {
                AlertManager.Instance.ShowAlert(AlertManager.AlertMessage.SEED_NOT_EXISTS, false);
                KadanManager.Instance.ShowGardenVisitors();
                Destroy(this.gameObject);
            }

            // Ceiling division: 13 seeds give (13 - 1) / 6 + 1 = 3 pages, 6 seeds give 1, and 0
            // seeds also give 1 because -1 / 6 truncates to 0.
            this.totalPageCount = (this.ownedSeedList.Count - 1) / MAX_BUTTON_COUNT + 1;
            this.SetSeedButon(this.ownedSeedList);

            // 右送りボタンクリック時
            this.right.btn.OnClickAsObservable()
                .Where(_ => !this.isContainerMoving)
                .Subscribe(_ => this.Slide(true)).AddTo(this.right);

            // 左送りボタンクリック時
            this.left.btn.OnClickAsObservable()
                .Where(_ => !this.isContainerMoving)
                .Subscribe(_ => this.Slide(false)).AddTo(this.left);

            // Arrows and flicks only matter with more than one page; OnFlick returns early when
            // this is false.
            this.showItemArrow = this.totalPageCount > 1;
            this.arrowItem.container.SetActive(this.showItemArrow); // 一ページ目しかない場合非表示
            // The first callback reports whether arrows should show; the other two always return
            // true.
            this.arrowItem.Init(
                () => {
                    var result = true;
                    return this.showItemArrow == result;
                },
                () => {
                    return true;
                },
                () => {
                    return true;
                }
            , 0.1f);

            this.SetFlickTrigger(this.bgPanel);

            if (this.openSound != null)
            {
                // A copy of the sound prefab is played and destroyed when it finishes, so the
                // assigned prefab itself is never played.
                SoundManager iOpenSound = GameObject.Instantiate<SoundManager>(this.openSound);
                iOpenSound.Play();
                iOpenSound.DestroyOnFinish();
            }

            // Visitors are hidden only when the popup stays open; the empty case above shows them
            // instead.
            if (ownedSeedList.Count != 0) KadanManager.Instance.HideGardenVisitors();

            // Set last, so isInit becomes true only after every binding and the sound are in
            // place.
            this.isInit = true;
        }

        /// <summary>
        /// 種ボタンの初期化
        /// </summary>
        /// <param name="ownedSeedList">所持アイテムリスト</param>
        private void SetSeedButon(List<OwnedFlowerSeed> ownedSeedList)
        {
            // Disposes the previous page's drag and click subscriptions, so a reused button does
            // not collect one sowing handler per page visited.
            this.seedButtonDisposables.Clear();
            // With 6 buttons and 8 seeds, page 1 gives start 6, end 12 and realEnd 8, so seeds 6
            // and 7 fill two buttons and the other four show blank frames.
            int startIndex = seedButtonList.Count * currentPage;
            int endIndex = seedButtonList.Count * (currentPage + 1);
            int realEndIndex = Mathf.Min(endIndex, ownedSeedList.Count);

            int buttonIndex = 0;
            //種を表示
            for (int iOwnedSeedIndex = startIndex; iOwnedSeedIndex < endIndex; iOwnedSeedIndex++)
            {
                // buttonIndex walks the buttons from 0 while iOwnedSeedIndex walks this page's
                // seed indices.
                SeedButton btn = seedButtonList[buttonIndex];

                if (iOwnedSeedIndex < realEndIndex)
                {
                    btn.gameObject.SetActive(true);
                    btn.Init(ownedSeedList[iOwnedSeedIndex]);

                    Button internalBtn = btn.GetComponentInChildren<Button>();
                    // Flick and sowing bindings are attached only to an inner Button that is
                    // currently active and enabled.
                    if (internalBtn != null && internalBtn.isActiveAndEnabled)
                    {
                        // Registering the flick trigger on the button too lets a flick that starts
                        // on a seed still change the page.
                        this.SetFlickTrigger(internalBtn.gameObject);

                        // 設置
                        DragObject dragObject = internalBtn.GetComponent<DragObject>();
                        // A drag is acted on only when a bed is currently touched, no slide is
                        // running and no flick cooldown is active; the touched bed is then passed
                        // on.
                        dragObject.OnDragObservable
                            .Select(_ => btn)
                            .Where(_ => KadanManager.Instance.GetTouched() != null && !this.isContainerMoving && !this.IsFlickAfterInvalid())
                            .Select((_) => { return KadanManager.Instance.GetTouched(); })
                            .Subscribe(
                            (Kadan a) => 
                            {
                                // Dropping onto this popup's own bed first arms isTouchOriginal;
                                // until then, drags onto other beds do nothing.
                                if (this.selectedKadan.ownedItemId == a.ownedItemId)
                                {
                                    this.isTouchOriginal = true;
                                }

                                if (this.isTouchOriginal) {
                                    Debug.Log("花壇に種を蒔く(drag) " + a.ownedItemId + "/" + btn.ownedSeed.itemId);
                                    KadanManager.Instance.Seeding(a, btn);
                                }
                            })
                        .AddTo(this.seedButtonDisposables);


                        // 設置
                        internalBtn.OnPointerClickAsObservable()
                            .Where(_ => !this.isContainerMoving && !this.IsFlickAfterInvalid())
                            .Subscribe((_) => {
                                Debug.Log("花壇に種を蒔く(click) " + this.selectedKadan.ownedItemId + "/" + btn.ownedSeed.itemId);
                                // A tap sows into the popup's own bed and sends an analytics event
                                // carrying the seed's item id.
                                KadanManager.Instance.Seeding(this.selectedKadan, btn);
                                Selririx.Pocoran.Util.ColomeGAUtil.LogEventWithCustomDim(
                                                    ColomeGAEvent.Category.Act.ToString(),
                                                    ColomeGAEvent.Action.Seeding.ToString(),
                                                    btn.ownedSeed.itemId.ToString()
                                                );
                            })
                            .AddTo(this.seedButtonDisposables);
                    }

                }
                else
                {
                    // 非表示
                    btn.InitNonButton();
                }
                buttonIndex++;
            }

            // 範囲外クリックで閉じる
            this.UpdateAsObservable().Where(_ => Input.GetMouseButtonUp(0) && !this.ClickButton() && !this.isContainerMoving && !this.IsFlickAfterInvalid())
                .FirstOrDefault()
                .Subscribe(_ => {
                    // Closes on the first mouse-up that is not on a seed or arrow button, outside
                    // slides and the flick cooldown; FirstOrDefault ends the subscription after
                    // one hit, and camera movement is released before the popup is destroyed.
                    CameraMoveManager.Instance.stopCameraMove = false;
                    //GardenVisitorsの表示
                    KadanManager.Instance.ShowGardenVisitors();
                    Destroy(this.gameObject);
                })
                .AddTo(this.gameObject);
        }

        /// <summary>
        /// ボタンかどうか
        /// </summary>
        /// <returns></returns>
        private bool ClickButton()
        {
            // Decides by name: the currently selected UI object counts as a button when its name
            // equals any seed button's or either arrow's name.
            GameObject o = EventSystem.current.currentSelectedGameObject;
            if (o == null || o.name == null)
            {
                return false;
            }

            // 所持アイテム
            for (int i = 0; i < this.seedButtonList.Count; i++)
            {
                if (this.seedButtonList[i].name == o.name)
                {
                    return true;
                }
            }

            // 矢印
            if (o.name == this.left.name || o.name == this.right.name)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// スライド処理
        /// </summary>
        /// <param name="right">右にスライドさせるか</param>
        private void Slide(bool right)
        {
            // Stays true until OnCompleteSlide, so arrows, flicks and sowing are ignored while the
            // container leaves the view.
            this.isContainerMoving = true;
            float amount = 0;
            if (right)
            {
                this.currentPage++;
                // Moving forward slides the container left by 1080 units; moving backward slides
                // it right.
                amount = -1080;
            }
            else
            {
                this.currentPage--;
                amount = 1080;
            }

            // Pages wrap: with 3 pages, going back from page 0 lands on page 2, and going forward
            // from page 2 returns to 0.
            if (currentPage < 0)
            {
                this.currentPage = this.totalPageCount - 1;
            }
            else if (this.currentPage >= this.totalPageCount)
            {
                this.currentPage = 0;
            }

            Vector2 position = this.container.anchoredPosition;
            position.x = amount;
            // Only x changes; OnCompleteSlide runs once the container has moved out.
            this.container.DOAnchorPos(position, ANIMATION_DURATION).OnComplete(this.OnCompleteSlide);

        }

        /// <summary>
        /// スライド処理完了時
        /// </summary>
        private void OnCompleteSlide()
        {
            // Rebinding happens while the container is off screen, so the page switch is not seen.
            this.SetSeedButon(this.ownedSeedList);

            Vector3 position = this.container.transform.localPosition;
            // Flips x to the opposite side, so a container that left to -1080 re-enters from 1080
            // as it tweens back to 0.
            position.x = -position.x;
            this.container.transform.localPosition = position;
            this.container.DOAnchorPos(new Vector2(0, this.container.anchoredPosition.y), ANIMATION_DURATION);

            // Cleared as soon as the return tween starts rather than when it ends, so input is
            // accepted while the page slides back in.
            this.isContainerMoving = false;
        }

        /// <summary>
        /// フリックイベントの通知を設定する
        /// </summary>
        /// <param name="go">対象</param>
        private void SetFlickTrigger(GameObject go)
        {
            // Reuses an existing trigger on the object or adds one; the subscription lives as long
            // as the popup.
            ObservableCustomPointerTrigger trigger = GetOrAddComponent<ObservableCustomPointerTrigger>(go);
            trigger.OnFlickEventAsObservable().Subscribe(this.OnFlick).AddTo(this.gameObject);
        }

        private void OnFlick(Vector2 velocity)
        {
            // Ignored when there is only one page or while a slide runs.
            if (!this.showItemArrow || this.isContainerMoving)
            {
                return;
            }

            if (Mathf.Abs(velocity.x) > FLICK_THRESHOLD_VELOCITY)
            {
                // フリック
                this.Slide(velocity.x < 0);
                // A leftward flick (negative x) goes to the next page; the 0.5 second cooldown
                // keeps the same gesture from also counting as a tap, drag or outside click.
                this.flickAfterInvalidSec = 0.5f;
            }
        }

        // フリック誤認対策
        private void FixedUpdate()
        {
            // The cooldown does not run during a slide, so it counts down only after
            // OnCompleteSlide; at a fixed step of 0.02 seconds, 0.5 takes 25 steps.
            if (!this.isContainerMoving && this.flickAfterInvalidSec > 0f) {
                this.flickAfterInvalidSec = Mathf.Max(this.flickAfterInvalidSec - Time.fixedDeltaTime, 0f);
            }
        }
        private bool IsFlickAfterInvalid()
        {
            // Checked by the drag, click and outside-click filters.
            return this.flickAfterInvalidSec > 0f;
        }
    }

}
