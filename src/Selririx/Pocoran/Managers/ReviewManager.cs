/*
 * Wraps the Sdkbox review prompt as a single scene-wide instance: Instance finds an existing
 * component or instantiates the "review" Resources prefab, and Awake removes duplicates.
 * OpenDialog rewires the SDK callbacks, loads the prompt texts and shows the dialog. The SDK
 * listeners only queue the caller's actions. The CallbackMainThread coroutine runs those actions
 * on Unity's main thread each frame until a button listener clears isDisplayDialog.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Selririx.Pocoran.Managers
{
  [RequireComponent(typeof(Sdkbox.Review))]
  public class ReviewManager : MonoBehaviour {
    private const string PATH_REVIEW_MANAGER = "review";
    public const string KEY_REVIEWED = "reviewed_flag";
    public enum PlatformType {
      Android = 0,
      iOS,
      MAX,
    }
    [System.Serializable]
    public class TextSetting {
      public string title;
      [TextAreaAttribute (3, 10)]
      public string message;
      public string rateButton;
      public string declineToRateButton;
      public string remindLaterButton;

      /// <summary>
      /// Maps the inspector fields onto the SDK prompt: remindLaterButton becomes the rate-later
      /// title and declineToRateButton the cancel title.
      /// </summary>
      public Sdkbox.Review.Prompt GetPrompt() {
        Sdkbox.Review.Prompt prompt = new Sdkbox.Review.Prompt ();
        prompt.title = title;
        prompt.message = message;
        prompt.rateLaterButtonTitle = remindLaterButton;
        prompt.cancelButtonTitle = declineToRateButton;
        prompt.rateButtonTitle = rateButton;
        return prompt;
      }
    }

    // インスタンスをpublicで取得できるプロパティ
    protected static ReviewManager m_instance;
    public static ReviewManager Instance {
      get {
        if (null == m_instance) {
          // もし、インスタンスが見当たらなかったら
          m_instance = GameObject.FindObjectOfType<ReviewManager> ();
          if (null == m_instance) {
            var fab = Instantiate (Resources.Load (PATH_REVIEW_MANAGER)) as GameObject;
            m_instance = fab.GetComponent<ReviewManager> ();
          }
        }
        return m_instance;
      }
    }

    public PlatformType platformType
    {
      // Fixed to Android, so GetSetting always reads androidSetting and iOSSetting is not used by
      // this code.
      get { return PlatformType.Android; }
    }

    Sdkbox.Review m_review; // レビュー取得ライブラリー
    public Sdkbox.Review review
    {
      get
      {
        m_review = m_review ?? GetComponent<Sdkbox.Review> ();
        return m_review;
      }
    }

    [SerializeField]
    private TextSetting androidSetting = new TextSetting ();
    [SerializeField]
    private TextSetting iOSSetting = new TextSetting ();

    /// <summary>
    /// Actions queued by the SDK listeners and drained by CallbackMainThread; isDisplayDialog is
    /// true while that coroutine runs.
    /// </summary>
    Queue<UnityEngine.Events.UnityAction> callbackQueue = new Queue<UnityEngine.Events.UnityAction> ();
    bool isDisplayDialog;

    void Awake () {
      // When m_instance is unset it is filled from FindObjectOfType, and any component that does
      // not match it destroys its whole GameObject.
      if (this != Instance) {
        Destroy (this.gameObject);
      } else {
        // すでにReviewをAddComponentで追加しているので、
        // 取得し忘れや、リソース削除防止の記述
        m_review = m_review ?? GetComponent<Sdkbox.Review> ();
      }
    }

    void OnDestroy()
    {
      m_review = null;
      androidSetting = null;
      iOSSetting = null;
      callbackQueue.Clear ();
      callbackQueue = null;
    }

    public void OpenDialog(UnityAction onOpen, UnityAction onRateButton, UnityAction onDeclineToRate, UnityAction onRemindLater)
    {
      // イベント削除
      review.callbacks.onDisplayAlert.RemoveAllListeners ();
      if (onOpen != null) {
        review.callbacks.onDisplayAlert.AddListener (() => {
          callbackQueue.Enqueue (onOpen);
        });
      }
      // 「評価しない」がクリックされた時
      review.callbacks.onDeclineToRate.RemoveAllListeners ();
      if (onDeclineToRate != null) {
        review.callbacks.onDeclineToRate.AddListener (() => {
          callbackQueue.Enqueue (onDeclineToRate);
          // The three button listeners clear isDisplayDialog, which ends the coroutine after one
          // more drain of the queue, so the chosen action still runs; the onOpen listener leaves
          // the flag set.
          isDisplayDialog = false;
        });
      }

      // 「評価する」がクリックされた時
      review.callbacks.onRate.RemoveAllListeners ();
      if (onRateButton != null) {
        review.callbacks.onRate.AddListener (() => {
          callbackQueue.Enqueue (onRateButton);
          isDisplayDialog = false;
        });
      }

      // 「あとで」がクリックされた時
      review.callbacks.onRemindLater.RemoveAllListeners ();
      if (onRemindLater != null) {
        review.callbacks.onRemindLater.AddListener (() => {
          callbackQueue.Enqueue (onRemindLater);
          isDisplayDialog = false;
        });
      }
      // テキスト情報の読み込み
      review.prompt = GetSetting(platformType);
      SetPromptSetting (review.prompt);

      // The coroutine sets isDisplayDialog during its first synchronous step, so a second
      // OpenDialog while the dialog is up reuses the running loop instead of starting another.
      if (!isDisplayDialog) {
        StartCoroutine (CallbackMainThread ());
      }

      review.UserDidSignificantEvent (true);
      // ダイアログ表示
      review.Show (true);
    }

    Sdkbox.Review.Prompt GetSetting(PlatformType setType) {
      TextSetting setting = null;
      switch (setType)
      {
        case PlatformType.Android:
          setting = androidSetting;
          break;
        case PlatformType.iOS:
          setting = iOSSetting;
          break;
      }
      // Returns null for any type other than Android or iOS.
      return setting == null ? null : setting.GetPrompt ();
    }
    void SetPromptSetting(Sdkbox.Review.Prompt setPrompt)
    {
      review.SetTitle (setPrompt.title);
      review.SetMessage (setPrompt.message);
      review.SetRateButtonTitle (setPrompt.rateButtonTitle);
      review.SetRateLaterButtonTitle (setPrompt.rateLaterButtonTitle);
      review.SetCancelButtonTitle (setPrompt.cancelButtonTitle);
    }

    // 再生ブロッキング防止のため、Unity側スレッドで動作するようにする
    IEnumerator CallbackMainThread()
    {
      isDisplayDialog = true;
      UnityAction callback = null;
      // Trace: a button press enqueues its action and clears the flag; on the next frame the loop
      // resumes after yield, runs every queued action, then sees the flag false and exits.
      while (isDisplayDialog) {
        yield return null;
        while (callbackQueue.Count > 0) {
          callback = callbackQueue.Dequeue ();
          callback.Invoke ();
          callback = null;
        }
      }
    }
  }
}
