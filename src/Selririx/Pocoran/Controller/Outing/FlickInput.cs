/*
 * Measures single-touch flicks. Update polls TouchUtil, recording the start position and time on
 * Begin and firing OnFlickStart. On Ended it computes direction, distance, duration and speed into
 * FlickValue, then fires OnFlickEnd after the property is updated. isTouching pairs each end with
 * a prior begin, so an end without a begin is ignored. Setting IsAvailable to false stops polling
 * entirely.
 */
using UnityEngine;
using System;
using UniRx;
using Selririx.Framework;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Controller.Outing
{
    /// <summary>
    /// フリック入力
    /// </summary>
    public class FlickInput : CustomMonoBehaviour
    {
        [SerializeField]
        private bool isAvailable = true;

        /// <summary>
        /// Set on begin and cleared on end; a touch that ends while disabled leaves it set until
        /// the next end.
        /// </summary>
        private bool isTouching = false;
        private Vector3 touchStartPos;


        private float touchStartTime;

        private ReactiveProperty<FlickValue> flickValue = new ReactiveProperty<FlickValue>();

        private Subject<FlickInput> onFlickStart = new Subject<FlickInput>();
        private Subject<FlickInput> onFlickEnd = new Subject<FlickInput>();

        public bool IsAvailable
        {
            get { return isAvailable; }
            set { isAvailable = value; }
        }

        public ReactiveProperty<FlickValue> FlickValue { get { return this.flickValue; } }

        public IObservable<FlickInput> OnFlickStart { get { return onFlickStart; } }

        public IObservable<FlickInput> OnFlickEnd { get { return onFlickEnd; } }

        void Update()
        {
            if (!isAvailable)
            {
                return;
            }
            var touchInfo = TouchUtil.GetTouch();
            if (touchInfo == TouchInfo.Begin)
            {
                BeginTouch();
            }
            else if (touchInfo == TouchInfo.Ended)
            {
                EndTouch();
            }
        }

        private void BeginTouch()
        {
            isTouching = true;
            touchStartPos = TouchUtil.GetTouchPosition();
            touchStartTime = Time.time;
            onFlickStart.OnNext(this);
        }

        private void EndTouch()
        {
            if (!isTouching)
            {
                return;
            }
            isTouching = false;
            var pos = TouchUtil.GetTouchPosition();
            var deg = GetDeg(touchStartPos, pos);
            var distance = Vector3.Distance(touchStartPos, pos);
            var dtime = Time.time - touchStartTime;
            // Speed is distance per second, so 200 units in 0.25 seconds gives 800.
            var speed = distance / dtime;
            // Each flick makes a new instance, so subscribers are notified even when the numbers
            // repeat.
            flickValue.Value = new FlickValue()
            {
                Deg = deg,
                Distanse = distance,
                DeltaTime = dtime,
                DeltaSpeed = speed
            };
            onFlickEnd.OnNext(this);
        }

        private int GetDeg(Vector3 a, Vector3 b)
        {
            // This is the angle clockwise from screen-up of the start-to-end motion: right gives
            // 90, down 180, left 270 and straight up 360.
            return Mathf.RoundToInt(180f + Mathf.Atan2(a.x - b.x, a.y - b.y) * Mathf.Rad2Deg);
        }
    }

    /// <summary>
    /// Distance uses TouchUtil's position units, and times are in Time.time seconds.
    /// </summary>
    [Serializable]
    public class FlickValue
    {
        /// <summary>
        /// フリックの方向
        /// </summary>
        public int Deg;
        /// <summary>
        /// フリックの距離
        /// </summary>
        public float Distanse;
        /// <summary>
        /// フリックにかかった時間
        /// </summary>
        public float DeltaTime;
        /// <summary>
        /// フリックの速度
        /// </summary>
        public float DeltaSpeed;
    }


    /// <summary>
    /// A concrete non-generic subclass so that Unity can serialize the reactive property.
    /// </summary>
    [Serializable]
    public class FlickValueReactiveProperty : ReactiveProperty<FlickValue>
    {
        public FlickValueReactiveProperty()
        {
        }

        public FlickValueReactiveProperty(FlickValue flickValue) : base(flickValue)
        {
        }
    }

}
