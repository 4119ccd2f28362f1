/*
 * Shows a Spine countdown animation after a stretch with no left-button press or tap, and runs a
 * callback when that animation finishes. Inisialize must come before CountStart: it stores the
 * callback and builds a timer stream that fires countdonwTime minus five seconds after
 * subscription, restarts on any press, and passes only ticks the given condition accepts.
 * CountStart subscribes and creates the countdown object on each tick, and CountStop disposes that
 * subscription. The next press removes the countdown object.
 */
using System;
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Spine;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using Event = UnityEngine.Event;

namespace Selririx.Pocoran.Managers.Outing
{
    public class CountDownManager : SingletonMonoBehaviour<CountDownManager>
    {
        public SkeletonAnimation countDownPrefab;
        
        public float countdonwTime = 30f;
        
        private IObservable<Unit> tapActionObservable;
        public IObservable<long> CountdownObservable { get; private set; }

        private IDisposable countdownDisposable = Disposable.Empty;

        private SkeletonAnimation countdownTimer;
        
        private System.Action completedAction;

        public Camera dispCamera;

        /// <summary>
        /// カウントダウンスタート時に呼ぶ
        /// </summary>
        /// <param name="countCondition">カウントダウンの条件 trueを返したらSE流す</param>
        public void Inisialize(System.Func<long, bool> countCondition, System.Action completedAction)
        {
            this.completedAction = completedAction;
            
            this.tapActionObservable = this.UpdateAsObservable()
                .Where(_ => Input.GetMouseButtonDown(0));

            // TakeUntil ends the timer when a press arrives and Repeat subscribes again, so each
            // press restarts the wait; with the default 30 the countdown appears 25 seconds after
            // the last press.
            this.CountdownObservable = Observable.Timer(System.TimeSpan.FromSeconds(countdonwTime - 5f))
                .TakeUntil(tapActionObservable)
                .Repeat()
                .Where(countCondition);
        }

        /// <summary>
        /// カウントダウンの監視をスタートさせる
        /// </summary>
        public void CountStart()
        {
            // ObserveOnMainThread moves each tick back to Unity's main thread, where Instantiate
            // has to run. AddTo also ends the subscription when this object is destroyed.
            this.countdownDisposable = this.CountdownObservable
                .SubscribeOn(Scheduler.ThreadPool)
                .ObserveOnMainThread()
                .Subscribe(_ =>
                {
                    this.CreateCountTimer();
                })
                .AddTo(this.gameObject);
        }

        /// <summary>
        /// カウントダウンの監視を止める
        /// </summary>
        public void CountStop()
        {
            this.countdownDisposable.Dispose();
        }    

        /// <summary>
        /// カウントダウン監視の条件の作成
        /// </summary>
        public void CreateCountTimer()
        {
            // A destroyed Unity object compares equal to null, so once the countdown has been
            // removed, a later tick creates a new one. Ticks that arrive while a countdown is
            // still showing create nothing.
            if (this.countdownTimer == null)
            {
                this.countdownTimer = GameObject.Instantiate(countDownPrefab);
                this.countdownTimer.transform.position = new Vector3(this.dispCamera.transform.position.x, this.dispCamera.transform.position.y, 0f);
                // Loop is false, so the track plays once and its Complete event fires one time for
                // each countdown created.
                var track = this.countdownTimer.state.SetAnimation(0, "countdown", false);
                if (this.completedAction != null)
                {
                    track.Complete += (state, trackIndex, loopCount) =>
                    {
                        completedAction();
                    };
                }

                // 何かタップしたらカウントダウン画像削除
                this.tapActionObservable
                    .FirstOrDefault()
                    .Subscribe(_ => GameObject.Destroy(this.countdownTimer.gameObject))
                    .AddTo(this.countdownTimer.gameObject);

            }
        }    
    }
}
