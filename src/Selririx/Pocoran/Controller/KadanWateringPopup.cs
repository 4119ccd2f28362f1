/*
 * Lets the player water one flower bed from a popup with a single watering button, either by
 * releasing the pointer on it or by dragging it onto a bed. Init stores the bed, and
 * SetWateringButon wires the drag, the pointer-up and two ways to close. The popup closes on a
 * mouse-up away from the button, or on any mouse-up once watering has been flagged through
 * isAlreadyShow.
 */
using Selririx.Framework;
using System;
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
    public class KadanWateringPopup : UIMonoBehaviour
    {
        public WateringButton btnWatering;

        private Kadan selectedKadan = null; // 花壇のデータ
        /// <summary>
        /// Set true after each watering; the second close path waits for it.
        /// </summary>
        private bool isAlreadyShow = false; // 1度でも表示したかどうか
        /// <summary>
        /// Latches true once a drag reaches this popup's own bed; after that, a drag waters
        /// whichever bed is touched.
        /// </summary>
        private bool isTouchOriginal = false; // 自分で初めから選択したもの

        private readonly Subject<WateringButton> onDrag = new Subject<WateringButton>();

        public IObservable<WateringButton> OnDragButtonObservable
        {
            get
            {
                return this.onDrag.AsObservable();
            }
        }

        public Kadan SelectedKadan
        {
            get
            {
                return this.selectedKadan;
            }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void Init(Kadan kadan)
        {
            this.selectedKadan = kadan;
            // Binding happens immediately in Init, so btnWatering must already be assigned.
            this.SetWateringButon();
        }

        /// <summary>
        /// 水やりボタンの初期化
        /// </summary>
        private void SetWateringButon()
        {
            // 設置
            this.btnWatering.dragObject.OnDragObservable
                .Select(_ => this.btnWatering)
                .Where(_ => KadanManager.Instance.GetTouched() != null)
                .Select((_) => { return KadanManager.Instance.GetTouched(); })
                .Subscribe(
                (Kadan a) => 
                {
                    // Until the popup's own bed has been touched during a drag, drags over other
                    // beds do nothing.
                    if (this.selectedKadan.ownedItemId == a.ownedItemId)
                    {
                        this.isTouchOriginal = true;
                    }
                    
                    if (this.isTouchOriginal) {
                        KadanManager.Instance.Watering(a, this.btnWatering);
                        this.isAlreadyShow = true;
                    }
                })
            .AddTo(this.gameObject);


            // 水やり
            this.btnWatering.OnPointerUpAsObservable()
                .Subscribe((_) => {
                    // Releasing the pointer on the button waters the popup's own bed directly.
                    KadanManager.Instance.Watering(this.selectedKadan, this.btnWatering);
                    this.isAlreadyShow = true;
                });

            // Visitors stay hidden while the popup is open; either close path shows them again.
            KadanManager.Instance.HideGardenVisitors();


            // 範囲外クリックで閉じる
            this.UpdateAsObservable().Where(_ => Input.GetMouseButtonUp(0) && this.ClickButton() == false)
                .FirstOrDefault()
                .Subscribe(_ => {
                    // Runs at most once because of FirstOrDefault; ClickButton treats only the
                    // watering button as inside the popup.
                    CameraMoveManager.Instance.stopCameraMove = false;
                    //GardenVisitorsの表示
                    KadanManager.Instance.ShowGardenVisitors();
                    Destroy(this.gameObject);
                    // Destroy takes effect at the end of the frame, so this line still runs.
                    this.isAlreadyShow = false;
                })
                .AddTo(this.gameObject);

            // 水やり後のクリックで閉じる
            this.UpdateAsObservable().Where(_ => this.isAlreadyShow && Input.GetMouseButtonUp(0))
                .Subscribe(_ => {
                    // Unlike the outside close, this subscription stays active for the popup's
                    // lifetime and closes on any mouse-up once watering has been flagged.
                    CameraMoveManager.Instance.stopCameraMove = false;
                    //GardenVisitorsの表示
                    KadanManager.Instance.ShowGardenVisitors();
                    Destroy(this.gameObject);
                    this.isAlreadyShow = false;
                })
                .AddTo(this);
        }

        /// <summary>
        /// ボタンかどうか
        /// </summary>
        /// <returns></returns>
        private bool ClickButton()
        {
            // Compares by name: only an object named like the watering button counts as inside.
            GameObject o = EventSystem.current.currentSelectedGameObject;
            if (o == null || o.name == null)
            {
                return false;
            }

            // 水やりボタン
            if (this.btnWatering.name == o.name)
            {
                return true;
            }

            return false;
        }
    }
}
