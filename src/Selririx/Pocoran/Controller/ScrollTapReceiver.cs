/*
 * Lets a button inside a ScrollRect fire at the end of a drag when the drag moved only a little.
 * Begin-drag resets the accumulated movement and records the time. Each drag event adds the
 * absolute change along the axes the ScrollRect can scroll. End-drag scales the total by screen
 * height and invokes the selected button's onClick if the result is under threshold. AddMove lets
 * other code add to the same total.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using Selririx.Pocoran.Controllers.Common;

using Selririx.Pocoran.Managers;

namespace Selririx.Pocoran.Controller
{

    /// <summary>
    /// スクロール時はタップを無効にするクラス.
    /// ScrollRectに、Buttonなどを入れたとき
    /// 
    /// 仕組み：
    /// スクロールさせるRectは大概入れ子状態になっているため、各々のレイヤーにこのクラスを当てはめるようにする.
    /// ScrollTapReceiverがマウスダウンを最も単純に(下層から上層に向かって)受け取り、
    /// マウスアップにて、マウスダウンとマウスアップの間にスクロールが生じていたとき
    /// マウスアップイベントの処理を無視する
    /// 
    /// [2017/02/28追加] : クリック → ドラッグ → クリックとした際、上記仕組み上、クリックしてしまったような挙動になるバグを修正
    /// </summary>
    [RequireComponent(typeof(ScrollRect))]
    public class ScrollTapReceiver : MonoBehaviour
    {
        private ScrollRect scroll;
        private Vector2 current;
        /// <summary>
        /// Movement limit in units scaled to a 1920-pixel-high screen. A drag total below it counts
        /// as a tap.
        /// </summary>
        public float threshold = 20;
        private float move;

        private void Awake()
        {
            scroll = GetComponent<ScrollRect>();
        }

        private void Start()
        {
            float time = 0f;
            scroll.OnBeginDragAsObservable().Subscribe(a =>
            {
                current = a.position;
                move = 0;
                time = Time.timeSinceLevelLoad;
            });
            scroll.OnDragAsObservable().Subscribe(a =>
            {

                // Axes the ScrollRect cannot scroll are zeroed, so movement along them adds
                // nothing.
                var delta = current - a.position;

                if (!scroll.vertical)
                {
                    delta.y = 0;
                }
                if (!scroll.horizontal)
                {
                    delta.x = 0;
                }

                move += Mathf.Abs(delta.x) + Mathf.Abs(delta.y);
                current = a.position;
            });
            scroll.OnEndDragAsObservable().Subscribe(a =>
            {
                var sec = Time.timeSinceLevelLoad - time;

                if (a == null || a.selectedObject == null || sec < 0)
                {
                    return;
                }

                Button btn;
                // A UICommonButton on the selected object takes precedence, and its inner btn is
                // used. Otherwise a plain Button on that object is used.
                UICommonButton btn2 = a.selectedObject.GetComponent<UICommonButton>();
                if (btn2 != null)
                {
                    btn = btn2.btn;
                }
                else {
                    btn = a.selectedObject.GetComponent<Button>();
                }

           
                
                if (btn != null)
                {
                    float value = 1920f / Screen.height; //2017 0218 高解像度端末での解像度に依存する誤差を吸収するために値を比例変換
                    // Example: on a 960-pixel-high screen the factor is 2, so 15 raw units become
                    // 30. With threshold 20 no click fires. The scaled value is stored back into
                    // move.
                    move = move * value;

                    if (move < threshold)
                    {
                        btn.onClick.Invoke();
                    }
                }

            }).AddTo(gameObject);

        }

        public void AddMove(Vector2 delta)
        {
            move += Mathf.Abs(delta.x) + Mathf.Abs(delta.y);
        }
    }

}
