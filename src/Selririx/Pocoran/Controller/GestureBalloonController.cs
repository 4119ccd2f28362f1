/*
 * Lists the owned gestures as buttons in a balloon. Initialize subscribes to the owned-gesture
 * stream, and each emission rebuilds one button per gesture. A click sends its gesture only when
 * IsLock is off and the predicate allows it. Open attaches the balloon to a target and follows it
 * every LateUpdate with an offset; Close clears the target and deactivates. IsOpen is the object's
 * own active flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using Selririx.Framework;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Controllers.Common;

namespace Selririx.Pocoran.Controller
{
    /// <summary>
    /// 所有ジェスチャーを並べた吹き出し. 選ぶと実行を通知する
    /// </summary>
    public class GestureBalloonController : UIMonoBehaviour
    {
        [SerializeField]
        RectTransform container;

        [SerializeField]
        UICommonButton cellPrefab;

        [SerializeField]
        Vector3 offset;

        readonly Subject<OwnedGesture> onSelect = new Subject<OwnedGesture>();
        readonly List<UICommonButton> cells = new List<UICommonButton>();
        /// <summary>
        /// Allows execution until Initialize supplies a predicate.
        /// </summary>
        Func<bool> canExecute = () => true;
        Transform target;

        /// <summary>実行中の通信があるあいだは選べない</summary>
        public bool IsLock { get; set; }

        public bool IsOpen { get { return gameObject.activeSelf; } }

        public IObservable<OwnedGesture> OnSelectAsObservable()
        {
            return onSelect;
        }

        public void Initialize(Func<bool> canExecutePredicate)
        {
            // A null predicate keeps every click allowed.
            canExecute = canExecutePredicate ?? (() => true);
            // The subscription lives as long as this component.
            GestureManager.LoadOwnedWithReloadIfAddOrRemove()
                .Subscribe(SetGestures)
                .AddTo(this);
        }

        void SetGestures(OwnedGesture[] gestures)
        {
            // Old buttons are destroyed before rebuilding, so a changed gesture list replaces the
            // old one.
            foreach (var cell in cells)
            {
                if (cell != null) Destroy(cell.gameObject);
            }
            cells.Clear();
            // Without a prefab the list stays empty and nothing can be selected.
            if (cellPrefab == null) return;
            foreach (var gesture in gestures)
            {
                // Captured for each loop pass so that each button sends its own gesture.
                var g = gesture;
                var cell = Instantiate(cellPrefab, container != null ? container : transform);
                if (cell.txtLabel != null) cell.txtLabel.text = g.itemModel.name;
                cell.OnClickCallBack(_ =>
                {
                    // Both checks run at click time, not when the button is built.
                    if (!IsLock && canExecute()) onSelect.OnNext(g);
                });
                cells.Add(cell);
            }
        }

        /// <summary>
        /// 開いていれば閉じ, 閉じていれば target の上に開く
        /// </summary>
        public void OpenOrClose(Transform target)
        {
            if (IsOpen)
            {
                Close();
            }
            else
            {
                Open(target);
            }
        }

        public void Open(Transform target)
        {
            this.target = target;
            gameObject.SetActive(true);
            Follow();
        }

        public void Close()
        {
            target = null;
            gameObject.SetActive(false);
        }

        void LateUpdate()
        {
            // Runs after the target moves in Update; an inactive balloon gets no LateUpdate.
            Follow();
        }

        void Follow()
        {
            if (target != null)
            {
                // The offset is added in world space.
                transform.position = target.position + offset;
            }
        }
    }
}
