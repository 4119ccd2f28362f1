/*
 * Tracks task objects in recast, keyed by instance id, and checks them every second: any object
 * whose end time has passed gets OnRecastEnd, is removed, and has its time bar closed if that bar
 * belongs to it. Show places a single time bar popup over an object, replacing any existing one;
 * the bar closes on a tap outside UI or on a scroll, and its promote button taps are forwarded to
 * OnTapPromoteButtonAsObservable. ShowConfirmRecoveryPopup fetches the diamond requirement, shows
 * a confirm popup, and on confirm sends a recovery request whose result becomes the object's new
 * instance. RecastTime holds the start and end times and derives the time left and the progress.
 */
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Triggers;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Controllers.Common;
using System;
using System.Collections.Generic;
using UniLinq;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using Selririx.Pocoran.Managers.Outing;

namespace Selririx.Pocoran.Manager
{
  public class RecastTimeManager : SingletonMonoBehaviour<RecastTimeManager>
  {
    public RectTransform rectTimerBar;     // 3DオブジェクトからUI表示用の座標に変換するためにscreenspace-cameraを指定すること
    public Camera mainCamera;              // メインカメラ
    public TimeBarPopup timeBarPopupPrefab;// タイマー表示に使用するポッドとプレハブ
    public DiamondConfirmPopupController diamondConfirmPopupPrefab; // オンタップで出現するダイアモンド消費ポップアップ
    /// <summary>
    /// Before any bar is shown this is the default pair, with key 0 and a null popup.
    /// </summary>
    private KeyValuePair<long, TimeBarPopup> timeBarPopup;          // タップしたインスタンスIDとポップアップのセット

    private readonly Subject<PointerEventData> onTapPromoteButton = new Subject<PointerEventData>();
    public IObservable<PointerEventData> OnTapPromoteButtonAsObservable { get { return onTapPromoteButton.AsObservable(); } }

    private Dictionary<long, TaskObjectBaseController> recastObjectMap = new Dictionary<long, TaskObjectBaseController>();

    protected override void Awake()
    {
      base.Awake();

      Observable.Interval(TimeSpan.FromSeconds(1))
       .Subscribe(_ =>
       {
         var now = ApplicationMonoBehaviour<DateTimeManager>.Instance.GetManagedTime();

         // Entries are read by index with ElementAt instead of foreach, so removing an entry
         // inside the loop does not break an enumerator.
         for (int i = 0; i < recastObjectMap.Count; i++)
         {
           var pair = this.recastObjectMap.ElementAt(i);
           var taskObject = pair.Value;

           if (taskObject.RecastTime.IsEnd(now))
           {
             taskObject.OnRecastEnd();
             this.recastObjectMap.Remove(pair.Key);

             // The shown bar is closed only when it belongs to the object that has just finished.
             if (timeBarPopup.Key == pair.Key)
             {
               DestroyPopup();
             }
           }
         }
       })
       .AddTo(this.gameObject);
    }

    public void Add(TaskObjectBaseController taskObject)
    {
      // Adding an id that is already present replaces the entry and calls OnRecastStart again.
      recastObjectMap[taskObject.InstanceId] = taskObject;
      taskObject.OnRecastStart();
    }

    public void Remove(long instanceId)
    {
      if (recastObjectMap.ContainsKey(instanceId))
      {
        recastObjectMap.Remove(instanceId);
      }
    }

    /// <summary>
    /// Among all recasting objects with the same FieldObject id as taskObject, the one ending last
    /// is found, and its bar is shown at taskObject's position without completion. For example,
    /// with two ending at 10:05 and 10:20, the 10:20 one is shown. Returns false when none match.
    /// </summary>
    public bool TryShowCommon(TaskObjectBaseController taskObject, DateTime now)
    {
      RecastTime targetRecast = null;
      long targetInstanceId = 0;
      foreach (var f in recastObjectMap) {
        if (f.Value.FieldObject.id != taskObject.FieldObject.id)
        {
          continue;
        }

        // The strict comparison keeps the first match found when end times are equal.
        if ((targetRecast == null) || (targetRecast.endTime < f.Value.RecastTime.endTime))
        {
          targetRecast = f.Value.RecastTime;
          targetInstanceId = f.Value.InstanceId;
        }
      }

      if (targetRecast != null)
      {
        Show(targetInstanceId, now, false, taskObject.transform);
        return true;
      }
      return false;
    }

    /// <summary>
    /// タイムバーを表示する
    /// 今回の要件ではポップアップに強化タイマーを紐付けていないので、設置物インスタンスIDで管理
    /// </summary>
    /// <param name="instanceId">タスクオブジェクトインスタンスID</param>
    /// <param name="now">現在日時取得</param>
    public TimeBarPopup Show(long instanceId, DateTime now, bool isCompletion = true, Transform transform = null)
    {
      if (!recastObjectMap.ContainsKey(instanceId))
      {
        return null;
      }

      var taskObject = recastObjectMap[instanceId];
      var recast = taskObject.RecastTime;

      // An entry with no RecastTime is dropped from the map, and no popup is made for it.
      if (recast == null)
      {
        // 強化中ではない場合は終了
        this.recastObjectMap.Remove(instanceId);
        return null;
      }

      // 既に他のが表示中の場合、そのタイマーバーのインスタンスIDを取得して削除
      var timeBar = timeBarPopup.Value;
      // Only one bar exists at a time, so any earlier bar is destroyed first.
      if (timeBar != null)
      {
        DestroyPopup();
      }

      // 表示するオブジェクト
      timeBar = Instantiate(timeBarPopupPrefab);
      // The bar sits at the origin of rectTimerBar, and rectTimerBar itself is moved to the object
      // below, so the bar follows that placement.
      timeBar.transform.SetParent(rectTimerBar);
      timeBar.transform.localScale = Vector3.one;
      timeBar.transform.localPosition = Vector3.zero;
      timeBar.Initialize(recast.startTime, recast.endTime, isCompletion);
      if (transform == null)
      {
        transform = taskObject.transform;
      }
      var pos = transform.position;
      // 表示位置、オブジェクトに対して若干上にオフセットする。元々は上から10pixelだが、スケールが変わっているので調整。
      pos = new UnityEngine.Vector3(pos.x, pos.y + 0.5f, pos.z);
      rectTimerBar.transform.position = pos;

      // 表示初期化済み、タップした時点で閉じるようにする。
      this.OnInputMouseButtonDownAsObservable()
        .Where(_ => !UGUIUtil.IsPointerOverUIObject())
        .Merge(this.OnInputScrollAsObservable())
        .FirstOrDefault()
        .Subscribe(_ =>
        {
          Destroy(timeBar.gameObject);
        })
        .AddTo(timeBar.gameObject);

      // Promote taps are pushed into the shared subject, which lets subscribers to
      // OnTapPromoteButtonAsObservable outlive any single bar.
      timeBar.OnPromteButtonClickObservable
        .Subscribe(onTapPromoteButton)
        .AddTo(timeBar.gameObject);

      // 作成したtimeBarとインスタンスIDをセット
      timeBarPopup = new KeyValuePair<long, TimeBarPopup>(instanceId, timeBar);
      return timeBar;
    }

    /// <summary>
    /// The object keeps its place in the map; only its instance data is replaced.
    /// </summary>
    public void Recovery(long instanceId, FieldObjectInstance newInstance)
    {
      if (!recastObjectMap.ContainsKey(instanceId))
      {
        return;
      }

      var taskObject = recastObjectMap[instanceId];
      taskObject.SetInstance(newInstance);
    }

    public void DestroyPopup()
    {
      if (timeBarPopup.Value != null)
      {
        Destroy(timeBarPopup.Value.gameObject);
      }
    }

    public void ShowConfirmRecoveryPopup(Action onComplete)
    {
      // ポップアップ外をタップしていた場合は即終了
      if (timeBarPopup.Value == null)
      {
        onComplete();
        return;
      }

      var instanceId = timeBarPopup.Key;

      CreateDiamondConfirmPopup(instanceId, () =>
      {
        // 回復リクエストを投げる
        FieldTaskManager.Instance.Recovery(instanceId, response =>
        {
          // Every path through the response callbacks, whether null response, success or
          // exception, calls onComplete once.
          if (response == null || response.requirement == null)
          {
            Debug.LogError("Recast Recovery Response is Null");
            onComplete();
            return;
          }

          // Diamonds and candy are deducted locally, and the top menu's diamond display is
          // refreshed before the new instance is applied.
          response.requirement.ConsumeDiamondAndCandy();
          Menu.Instance.topMenu.diamond.Init();

          Recovery(instanceId, response.result);

          onComplete();
          return;
        },
        ex =>
        {
          Debug.LogException(ex);
          onComplete();
          return;
        });
        return;
      }, onComplete);
    }

    private void CreateDiamondConfirmPopup(long instanceId, Action onSuccess, Action onComplete)
    {
      // The requirement is fetched before the popup is built; a null result or an error ends the
      // flow through onComplete, and no popup is shown.
      new FieldObjectRecastRequirmentDao().GetResult(instanceId, requirment =>
      {
        // The manager's own GameObject is made active before the popup is created.
        gameObject.SetActive(true);

        if (requirment == null)
        {
          Debug.LogError("Recast: Requirment is Null");
          onComplete();
          return;
        }
        var requireDiamond = requirment.diamond;
        var popup = PopupManager.Instance.Create(diamondConfirmPopupPrefab);
        popup.SetInfo(requireDiamond,
                      onSuccess,
                      onComplete,
                      () =>
                      {
                        // The popup's fourth callback runs the whole fetch again with the same
                        // callbacks, so the diamond amount is read fresh.
                        CreateDiamondConfirmPopup(instanceId, onSuccess, onComplete);
                      });
        return;
      },
      ex =>
      {
        Debug.LogException(ex);
        onComplete();
        return;
      });
    }
  }

  public class RecastTime
  {
    public DateTime startTime;
    public DateTime endTime;
    public bool Recoverable { get; set; }

    public RecastTime(DateTime startTime, DateTime endTime, bool recoverable = true)
    {
      this.startTime = startTime;
      this.endTime = endTime;
      this.Recoverable = recoverable;
    }

    public TimeSpan GetTimeLeft()
    {
      return endTime - ApplicationMonoBehaviour<DateTimeManager>.Instance.GetManagedTime();
    }

    public string GetTimeLeftToString()
    {
      var timeSpan = GetTimeLeft();
      // TimeSpan.Hours leaves out whole days, so 1 day 2 h 5 m 9 s left shows as 2時間5分9秒; after
      // the end time all parts are negative.
      return string.Format("{0}時間{1}分{2}秒", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
    }

    public float GetRecastTimeProgress(DateTime now)
    {
      var timeSpan = now - startTime;
      // For example, start 10:00, end 10:10 and now 10:05 give 300 / 600 = 0.5. The value is not
      // clamped, so it is below 0 before the start and above 1 after the end.
      return (float)(timeSpan.TotalSeconds / (endTime - startTime).TotalSeconds);
    }

    public bool IsEnd(DateTime now)
    {
      // An end time equal to now already counts as ended.
      return this.endTime <= now;
    }
  }
}
