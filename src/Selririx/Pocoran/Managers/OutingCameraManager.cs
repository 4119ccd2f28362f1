/*
 * Turns a two-finger pinch into zoom on an orthographic camera. Awake builds a per-frame stream of
 * touch arrays, skipping frames while a UI object is selected or stopCamera is set, and pairs each
 * frame with the next one. Other code can subscribe to the same pairs through OnTouchObservable.
 * When both frames in a pair have at least two touches, the camera's orthographic size is scaled
 * by the ratio of the finger distances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Selririx.Framework;
using UniRx;
using UniRx.Triggers;

namespace Selririx.Pocoran.Managers
{
    public class OutingCameraManager : SingletonMonoBehaviour<Selririx.Pocoran.Managers.OutingCameraManager>
    {
        public Camera targetCamera;

        public bool stopCamera { get; set; }

        /// <summary>
        /// 散歩場所タップの通知
        /// </summary>
        public IObservable<IList<Touch[]>> OnTouchObservable { get; private set; }

        // Use this for initialization
        private void Awake()
        {
            // Buffer(2, 1) emits overlapping pairs (frames A and B, then B and C), so each pair
            // holds the previous and the current touches.
            OnTouchObservable =
            this.UpdateAsObservable()
                            .Where(_ => EventSystem.current.currentSelectedGameObject == null && !this.stopCamera)
                            .Select(_ => Input.touches)
                            .Buffer(2, 1)
            ;

            OnTouchObservable
                            .Where(x => x.All(y => y.Length >= 2))
                            .Select(x => GetDistance(x[0]) / GetDistance(x[1]))
                            .Where(x => x > 0.0f && !float.IsInfinity(x))
                            .Subscribe(x =>
                            {
                                targetCamera.orthographicSize *= x;
                            });
        }

        /// <summary>
        /// タッチ情報の中心位置を計算する
        /// </summary>
        /// <param name="touches"></param>
        /// <returns></returns>
        private static Vector2 GetCenter(Touch[] touches)
        {
            // Averages the touch positions; for example, (0,0) and (100,50) give (50,25).
            return touches.Select(touch => touch.position).Aggregate(Vector2.zero, (previous, current) => { return previous + current; }) / touches.Length;
        }

        /// <summary>
        /// タッチ情報からタッチ間距離を計算する
        /// </summary>
        /// <param name="touches"></param>
        /// <returns></returns>
        private static float GetDistance(Touch[] touches)
        {
            // Only the first two touches are measured, so any further fingers are ignored.
            return Vector2.Distance(touches[1].position, touches[0].position);
        }

    }
}
