/*
 * A speech balloon that grows open, types a message in, and shrinks away before destroying its own
 * object. Setup goes through chained methods that each return the balloon. The DoScale variants
 * start an opening tween and store the duration and ease that Close later reuses in reverse. Size,
 * colour, tip and auto-close setters adjust layout and behaviour. ReadMessage types text with a
 * DOTween text tween, waiting for the opening tween when asked to; when typing finishes,
 * ReadComplete raises the read event and, with auto-close on, schedules Close, which raises the
 * close event before the object is destroyed.
 */
using System;
using DG.Tweening;
using Selririx.Framework;
using Selririx.Pocoran.Triggers;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
    public class CommonTextBalloon : UIMonoBehaviour
    {

        #region Field

        [SerializeField]
        Text message;

        [SerializeField]
        RectTransform messageArea;

        [SerializeField]
        RectTransform tip;

        [SerializeField]
        ContentSizeFitter sizeFitter;

        /// <summary>
        /// Typing tween started by ReadMessage; ReadCancel kills it while it plays.
        /// </summary>
        Tweener readTwneer;

        /// <summary>
        /// Opening tween from the latest DoScale call; ReadMessage may wait on it.
        /// </summary>
        Tweener scaleTwneer;

        /// <summary>
        /// Set by the DoScale methods; when true and the opening tween still plays, ReadMessage
        /// defers typing until that tween completes.
        /// </summary>
        bool isWait = false;

        /// <summary>
        /// テキスト読取後、自動で消えるかどうか
        /// </summary>
        bool isAutoClose = false;

        /// <summary>
        /// 自動で消す際に使用するタイム
        /// </summary>
        float delayTimeByClose;

        /// <summary>
        /// X方向の拡大に使用する時間
        /// </summary>
        float doScaleXDuration = 0f;

        /// <summary>
        /// Y方向の拡大に使用する時間
        /// </summary>
        float doScaleYDuration = 0f;

        /// <summary>
        /// Xに変化する時のスケールのアニメーション
        /// </summary>
        DG.Tweening.Ease doScaleXEase;

        /// <summary>
        /// Yに変化する時のスケールのアニメーション
        /// </summary>
        DG.Tweening.Ease doScaleYEase;

        #endregion

        #region Event

        /// <summary>
        /// Raised by ReadComplete; handlers added with OnReadCompleted accumulate.
        /// </summary>
        event System.Action<CommonTextBalloon> onReadCompleted;

        event System.Action<CommonTextBalloon> onClose;

        #endregion Event

        #region Proparty

        public Text Message {
            get {
                // Falls back to the first Text found under this object when none is assigned, and
                // keeps it for later calls.
                return message ?? (message = GetComponentInChildren<Text> ());
            }
        }

        public ContentSizeFitter SizeFitter {
            get {
                // Looked up on the Message text's own object, so the fitter sizes the text element
                // itself.
                return sizeFitter ?? (sizeFitter = Message.GetComponent<ContentSizeFitter> ());
            }
        }

        #endregion Proparty

        #region ObservableProperty

        public System.IObservable<UnityEngine.EventSystems.PointerEventData> OnTapAsObservable {
            get {
                // Emits when a pointer goes down on the message area only, not anywhere else on
                // the balloon.
                return messageArea.OnPointerDownAsObservable ();
            }
        }

        #endregion ObservableProperty

        #region PublicMethod

        public void ReadMessage(string text, bool isSpeedBased = true, float duration = 0f,
                                Ease ease = Ease.Linear, AnimationCurve curve = null) {
            // Clearing first means the balloon shows nothing while it waits for the opening tween.
            Message.text = string.Empty;
            ReadCancel ();

            TweenCallback scalingEndCallback = () => {
                isWait = false;
                ReadCancel ();
                if(0 < duration) {
                    // With speed-based on, DOTween treats duration as characters per second, so 20
                    // characters at 10 give a 2-second reveal; with it off, duration is the total
                    // time. ReadComplete runs when the tween finishes, not when it is killed.
                    readTwneer = Message.DOText (text, duration).SetSpeedBased (isSpeedBased).OnComplete (ReadComplete);
                    // A curve, when given, takes the place of the ease.
                    if(curve != null) {
                        readTwneer.SetEase (curve);
                    } else {
                        readTwneer.SetEase (ease);
                    }
                } else {
                    // A duration of zero or less shows the whole text at once and raises
                    // completion synchronously.
                    readTwneer = Message.DOText (text, 0f);
                    ReadComplete ();
                }
            };
            if(isWait && scaleTwneer != null && scaleTwneer.IsPlaying ()) {
                // Typing starts from the opening tween's completion callback.
                scaleTwneer.OnComplete (scalingEndCallback);
            } else {
                scalingEndCallback ();
            }
        }

        public void ReadMessage(TextEasePair textEasePair) {
            // The curve is passed only for Ease.INTERNAL_Custom; with any other ease it is
            // replaced by null so the ease is used.
            ReadMessage (textEasePair.text, textEasePair.isSpeedBase,
                         textEasePair.duration, textEasePair.ease,
                         textEasePair.ease != Ease.INTERNAL_Custom ? null : textEasePair.curve);
        }

        public void ReadCancel() {
            // A paused or finished tween is left alone, and killing does not run ReadComplete.
            if (readTwneer != null && readTwneer.IsPlaying ()) {
                readTwneer.Kill ();
            }
        }

        /// <summary>
        /// Shrinks each axis that has a stored nonzero duration, and lets the longer of the two
        /// tweens decide when the close event fires and the object is destroyed.
        /// </summary>
        public void Close() {
            Tweener scalingX = null;
            Tweener scalingY = null;
            if (0f != doScaleXDuration) {
                scalingX = transform.DOScaleX (0f, doScaleXDuration)
                                .SetEase (doScaleXEase);
            }
            if (0f != doScaleYDuration) {
                scalingY = transform.DOScaleY (0, doScaleYDuration)
                                    .SetEase (doScaleYEase);
            }
            // Ties go to Y. After DoScale(0.25f) both are 0.25, so the Y tween ends the balloon;
            // after only DoScaleX(0.3f), X is 0.3 against 0 and the X tween ends it; with no
            // DoScale call both are 0 and the balloon closes at once.
            if(doScaleXDuration > doScaleYDuration) {
                if (scalingX == null) {
                    if (onClose != null) {
                        onClose (this);
                    }
                    // onClose runs before destruction, so handlers still see a live balloon.
                    Destroy (this.gameObject);
                } else {
                    scalingX.OnComplete (() => {
                        if (onClose != null) {
                            onClose (this);
                        }
                        Destroy (this.gameObject);
                    });
                }

            } else {
                if (scalingY == null) {
                    if (onClose != null) {
                        onClose (this);
                    }
                    Destroy (this.gameObject);
                } else {
                    scalingY.OnComplete (() => {
                        if (onClose != null) {
                            onClose (this);
                        }
                        Destroy (this.gameObject);
                    });
                }
            }
        }

        #endregion PublicMethod

        #region PrivateMethod

        /// <summary>
        /// Called either from the typing tween's completion or directly for instant text.
        /// </summary>
        void ReadComplete() {
            if (onReadCompleted != null) {
                onReadCompleted (this);
            }

            if (isAutoClose) {
                // Tied to the game object, so the pending Close is dropped if the balloon is
                // destroyed first.
                Observable.Timer (System.TimeSpan.FromSeconds (delayTimeByClose))
                                       .Subscribe ((_) => {
                    Close ();
                })
                          .AddTo (this.gameObject);
            }
        }

        #endregion PrivateMethod

        #region PublicSetMethod

        /// <summary>
        /// Collapses Y to 0 and tweens it back to 1; the stored duration and ease let Close shrink
        /// the same axis. Calling another DoScale method afterwards replaces the opening tween and
        /// the starting scale.
        /// </summary>
        public CommonTextBalloon DoScaleY(float duration = 0.25f, Ease ease = Ease.Linear, bool isWait = true) {
            this.isWait = isWait;
            doScaleYDuration = duration;
            doScaleYEase = ease;
            transform.localScale = new Vector3 (1, 0, 1);
            scaleTwneer = transform.DOScaleY (1, duration).SetEase (ease);
            return this;
        }

        public CommonTextBalloon DoScaleX(float duration = 0.25f, Ease ease = Ease.Linear, bool isWait = true) {
            this.isWait = isWait;
            doScaleXDuration = duration;
            doScaleXEase = ease;
            transform.localScale = new Vector3 (0, 1, 1);
            scaleTwneer = transform.DOScaleX (1, duration).SetEase (ease);
            return this;
        }

        /// <summary>
        /// Sets both stored durations, so Close shrinks both axes and waits on the Y tween.
        /// </summary>
        public CommonTextBalloon DoScale(float duration = 0.25f, Ease ease = Ease.Linear, bool isWait = true) {
            this.isWait = isWait;
            doScaleXDuration = duration;
            doScaleYDuration = duration;
            doScaleXEase = doScaleYEase = ease;
            transform.localScale = Vector3.zero;
            scaleTwneer = transform.DOScale (Vector3.one, duration).SetEase (ease);
            return this;
        }

        /// <summary>高さを自由に伸縮できるように設定をする。</summary>
        /// <param name="height">高さの値。縦幅</param>
        public CommonTextBalloon SetFlexibleHeight(float height) {
            // Vertical fitting is turned off first; otherwise the fitter would overwrite the
            // height set next. The width is kept.
            SizeFitter.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
            var oldValue = Message.rectTransform.sizeDelta;
            Message.rectTransform.sizeDelta = new Vector2 (oldValue.x, height);
            return this;
        }

        public CommonTextBalloon SetFlexibleWidth(float width) {
            // Same as SetFlexibleHeight for the width; the height is kept.
            SizeFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            var oldValue = Message.rectTransform.sizeDelta;
            Message.rectTransform.sizeDelta = new Vector2 (width, oldValue.y);
            return this;
        }

        public CommonTextBalloon SetFittable
            (bool isFittableWidth = true, bool isFittableHeight = true) {
            // Passing false leaves that axis's current fit mode as it is rather than
            // unconstraining it.
            if (isFittableWidth) {
                SizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            };
            if (isFittableHeight) {
                SizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            return this;
        }

        public CommonTextBalloon SetBalloonColor(Color color) {
            // Tip and message area get one shared colour; both need an Image component.
            tip.GetComponent<Image> ().color =
                messageArea.GetComponent<Image> ().color = color;
            return this;
        }

        public CommonTextBalloon SetTipPoint(TipPoint tipPoint) {
            // DownLeft and any unlisted value keep -1; DownCenter gives 0.5 and DownRight gives 2.
            float pivotX = -1f;
            switch (tipPoint) {
                case TipPoint.DownLeft:
                    break;
                case TipPoint.DownCenter:
                    pivotX = 0.5f;
                    break;
                case TipPoint.DownRight:
                    pivotX = 2f;
                    break;
                default:
                    break;
            }
            return SetTipPoint (pivotX);
        }

        public CommonTextBalloon SetTipPoint(float pivotX) {
            tip.pivot = new Vector2 (pivotX, tip.pivot.y);
            var messagePivotX = 0.0f;
            // Message pivot follows the tip pivot by range: below 0 gives 0, from 0 to under 1
            // gives 0.5, and 1 or more gives 1. So -1 yields 0, 0.5 yields 0.5, and 2 yields 1.
            if (0 <= pivotX) {
                messagePivotX = pivotX < 1 ? 0.5f : 1;
            }
            messageArea.pivot = new Vector2 (messagePivotX, messageArea.pivot.y);

            // Both parts move to x 0 so their pivots alone set the alignment; with tip pivot -1,
            // the tip's left edge lands one tip width right of that point.
            messageArea.localPosition = new Vector2 (0, messageArea.localPosition.y);
            tip.localPosition = new Vector2 (0, tip.localPosition.y);
            return this;
        }

        public CommonTextBalloon SetPosition(Vector3 pos) {
            // Sets the world-space position, not the anchored position.
            transform.position = pos;
            return this;
        }

        public CommonTextBalloon SetAutoClose(float delayTime = 0f) {
            // The delay in seconds counts from read completion, not from this call.
            isAutoClose = true;
            delayTimeByClose = delayTime;
            return this;
        }

        public CommonTextBalloon OnReadCompleted(System.Action<CommonTextBalloon> onCompleted) {
            // Handlers are added, not replaced, so each call registers one more.
            onReadCompleted += onCompleted;
            return this;
        }

        public CommonTextBalloon OnClose(System.Action<CommonTextBalloon> onClose) {
            this.onClose += onClose;
            return this;
        }

        #endregion PublicSetMethod

        #region 内部クラス

        /// <summary>三角が出ている位置</summary>
        public enum TipPoint
        {
            DownLeft,
            DownCenter,
            DownRight
        }

        #endregion
    }

    /// <summary>
    /// Serializable so a message and its timing can be set in the inspector and handed to
    /// ReadMessage.
    /// </summary>
    [System.Serializable]
    public class TextEasePair
    {
        [Multiline]
        public string text;
        public bool isSpeedBase;
        /// <summary>
        /// Zero or less shows the text at once; with isSpeedBase it means characters per second.
        /// </summary>
        public float duration = 0;
        public AnimationCurve curve;
        /// <summary>
        /// もしEase値が設定されているのであれば、curveの値がどのようであっても
        /// Ease値が優先されて使用される。
        /// もしEase値を使用する際には<see cref="Ease.INTERNAL_Custom"/>
        /// を指定すればcurveの値が使用される
        /// </summary>
        public Ease ease = Ease.Linear;
    }
}
