/*
 * Fades a tips image, a banner image and a cutout image's AlphaRange together between 0 (hidden)
 * and 1 (shown). Show and Hide both go through StartAnimation, which either sets the end alpha at
 * once or snaps to the start alpha and runs the InnerStartAnimation coroutine. A request made
 * while a fade is running is only stored in revIsDirectionNormal, and the coroutine picks it up
 * after the current RunAnimation pass, so requests chain instead of restarting unless isForce is
 * set. Completion callbacks gather on one Subject, which is told the final direction and then
 * dropped.
 */
using UnityEngine;
using System.Collections;
using System;
using UniRx;
using Selririx.Pocoran.UI;
using Selririx.Pocoran.Util;
using UnityEngine.UI;
namespace Selririx.Pocoran.Animations {
    /**
	* @brief 画面背景透過アニメーション
	*/
    public class TipsBackgroundTransition : MonoBehaviour
    {
        [SerializeField]
        float duration;
        [SerializeField]
        CombineCutoutAlphaImage cutoutAlphaImage;
        /// <summary>
        /// Seconds a delayed start waits before fading; a queued direction change ends the wait
        /// early.
        /// </summary>
        float ANIMATION_DELAY = 3f;
        float prevTime;
        float time;
        /// <summary>
        /// True while fading in towards alpha 1, false while fading out towards 0.
        /// </summary>
        bool isNormalDirection;
        /// <summary>
        /// Direction queued while a fade runs; null means nothing is pending.
        /// </summary>
        bool? revIsDirectionNormal;
        /// <summary>
        /// Created on the first animated request and set to null after each completion, so
        /// callbacks added before a completion are only notified by that completion.
        /// </summary>
        Subject<bool> subscriber;
        public bool isAnimating { get; set; }

        RawImage tipsImage;
        RawImage bannerImage;

        public void SetImage(RawImage tipsImage, RawImage bannerImage) {
            this.tipsImage = tipsImage;
            this.bannerImage = bannerImage;
            // Copies the cutout image's current alpha onto the newly given images so all three
            // start in step.
            this.UpdateAlpha(cutoutAlphaImage.AlphaRange);
        }

        public void Show(bool isAnimate = false, bool isDelayStart = false, Action<bool> onAnimationCompleted=null) {
            Debug.Log("_____ Show: isAnimate = " +  isAnimate + ", isAnimating = " + this.isAnimating);
            this.StartAnimation(true, isAnimate, isDelayStart, onAnimationCompleted, false);
        }

        public void Hide(bool isAnimate = false, Action<bool> onAnimationCompleted = null, bool isForce=false) {
            Debug.Log("_____ Hide: isAnimate = " + isAnimate + ", isAnimating = " + this.isAnimating);
            this.StartAnimation(false, isAnimate, false, onAnimationCompleted, isForce);
        }

        void UpdateAlpha(float a) {
            if (tipsImage != null) {
                Color color = tipsImage.color;
                tipsImage.color = new Color(color.r, color.g, color.b, a);
            }
            if (bannerImage != null) {
                Color color = bannerImage.color;
                bannerImage.color = new Color(color.r, color.g, color.b, a);
            }
            cutoutAlphaImage.AlphaRange = a;
        }

        /// <summary>
        /// A call without animation clears any queued request and jumps to the end alpha: 1 for
        /// show, 0 for hide. An animated call when idle (or with isForce) restarts the coroutine;
        /// otherwise it only queues the direction for the running coroutine.
        /// </summary>
        void StartAnimation(bool isNormalDirection, bool isAnimate, bool isDelayStart, Action<bool> onAnimationCompleted, bool isForce) {
            // Callbacks are only registered for animated calls, so an instant Show or Hide never
            // invokes onAnimationCompleted.
            if (isAnimate && onAnimationCompleted != null)
            {
                this.AddOnAnimationCompletedAction(onAnimationCompleted);
            }

            if (!isAnimate) {
                this.revIsDirectionNormal = null;
                this.UpdateAlpha(!isNormalDirection ? 0 : 1);
                return;
            }

            if (!this.isAnimating || isForce) {
                this.revIsDirectionNormal = null;
                this.isNormalDirection = isNormalDirection;
                // Snaps to the start alpha: a fade-in starts from 0 and a fade-out from 1.
                this.UpdateAlpha(isNormalDirection ? 0 : 1);
                if (!gameObject.activeSelf)
                {
                    gameObject.SetActive(true);
                }
                if (gameObject.GetActive())
                {
                    // Stops the previous coroutine so a forced restart never leaves two fades
                    // writing alpha at once.
                    StopAllCoroutines();
                    StartCoroutine(InnerStartAnimation(isDelayStart));
                }
                
            }
            else {
                revIsDirectionNormal = isNormalDirection;
            }
        }

        IEnumerator InnerStartAnimation(bool isDelayStart) {
            isAnimating = true;
            if (isDelayStart) {
                // Delay is measured with Time.fixedTime, the same clock RunAnimation uses.
                float startTime = Time.fixedTime;
                while (gameObject != null) {
                    if (Time.fixedTime - startTime >= this.ANIMATION_DELAY) {
                        break;
                    }
                    if (revIsDirectionNormal != null) {
                        break;
                    }
                    yield return new WaitForEndOfFrame();
                }
            }

            do {
                // Each pass consumes the queued direction. For example, while fading in (true)
                // with false queued, alpha is first snapped to 1, the end of the current
                // direction, and the next pass fades out from there.
                if (this.revIsDirectionNormal != null)
                {
                    if (this.isNormalDirection != this.revIsDirectionNormal.Value)
                    {
                        this.UpdateAlpha(!isNormalDirection ? 0 : 1);
                    }
                    this.isNormalDirection = this.revIsDirectionNormal.Value;
                    this.revIsDirectionNormal = null;
                }
                yield return this.RunAnimation();
            } while (this.revIsDirectionNormal != null);
            // isAnimating is cleared before the callbacks run, so a callback can start a new
            // animated request.
            this.isAnimating = false;
            this.OnAnimationCompleted();
        }

        IEnumerator RunAnimation() {
            // A zero duration sets the end alpha at once and skips the loop.
            bool isDone = this.duration == 0f;
            if (isDone) {
                this.UpdateAlpha(this.isNormalDirection ? 1f : 0f);
            }
            this.time = 0.0f;
            this.prevTime = Time.fixedTime;
            // Hiding runs faster: with duration 0.6, a fade-out lasts 0.4.
            float duration = this.isNormalDirection ? this.duration : this.duration / 1.5f;
            while (!isDone) {
                if (gameObject == null)
                {
                    yield break;
                }
                var tick = DateTime.Now.Ticks;
                // Elapsed time builds from fixedTime deltas between frames.
                time += (Time.fixedTime - prevTime);
                prevTime = Time.fixedTime;
                var t = time / duration;
                float ratio = EasingUtil.easeOutQuint(t, 0f, 1f, 1f);
                if (ratio >= 1f) {
                    ratio = 1f;
                    isDone = true;
                }

                if (this.isNormalDirection) {
                    // A fade-in stops as soon as the cutout alpha already reads 1 from an earlier
                    // frame.
                    if (cutoutAlphaImage.AlphaRange == 1f) {
                        break;
                    }
                }
                else {
                    // Inverting the ratio makes alpha fall from 1 to 0; once the cutout alpha is
                    // below 0.2 (for example 0.15), it is set to 0 and the fade ends.
                    ratio = 1f - ratio;
                    if (cutoutAlphaImage.AlphaRange < 0.2f) {
                        this.UpdateAlpha(0f);
                        break;
                    }
                }

                this.UpdateAlpha(ratio);
                yield return new WaitForEndOfFrame();
            }
        }

        void OnAnimationCompleted() {
            if (this.subscriber != null) {
                this.subscriber.OnNext(isNormalDirection);
            }
            this.subscriber = null;
        }

        void AddOnAnimationCompletedAction(Action<bool> onAnimationCompleted) {
            if (this.subscriber == null)
            {
                this.subscriber = new Subject<bool>();
            }
            // Subscriptions are disposed with this gameObject.
            this.subscriber.Subscribe(onAnimationCompleted).AddTo(gameObject);
        }
    }
}
