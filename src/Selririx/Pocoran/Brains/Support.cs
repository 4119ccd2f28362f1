/*
 * Guards scene startup and loads shared data. Awake creates the common objects. When Title is
 * active, it stamps the day of year and a random offset into PlayerPrefs; any other scene is sent
 * back to Title once that stamp is missing or stale. InitDataManagers starts the loads along with
 * a progress coroutine, and CheckDataManagersInit is the readiness test that callers poll.
 * StartInitialize wraps both into one coroutine with a single success or error callback.
 * StartUpCheck sends at most one startup request per day of year, using the static
 * latestStartUpCheck that SaveTitleCheckStatus clears.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Brain;

namespace Selririx.Pocoran.Brains {

  public class Support : SingletonMonoBehaviour<Support> {

    /// <summary>
    /// 10.4 最終起動チェックのPlayerPrefKey
    /// </summary>
    public const string LatestCheckDateKey = "icxdz4_r";
    /// <summary>
    /// 10.4 最終起動チェックのランダム値
    /// </summary>
    public const string CheckTimeKey = "ekin8z";
    /// <summary>
    /// 10.4 最終起動チェック
    /// </summary>
    public static DateTime latestServerCheck;


    /// <summary>
    /// 10.4 ダミーユーザーか
    /// </summary>
    static bool IsDummy {
      get {
        return false;
      }
    }

    /// <summary>
    /// 10.4 ダミーモードにする場合はfalse
    /// </summary>
    /// <returns></returns>
    public static bool CheckUserDataFlag() {
      // IsDummy is fixed at false, so this is true exactly when UserSettings.IsDummy() is false. A
      // true result selects the normal user data path in the checks below.
      return !UserSettings.IsDummy() || IsDummy;
    }

    //-- MonoBehaviour -----------------------

    protected override void Awake() {

      base.Awake();
      // 10.4 共通オブジェクト初期化
      CommonObjectManager commonObjectManager = CommonObjectManager.Instance;

      // 10.4　Title起動チェック
      SaveTitleCheckStatus();
      // 10.4　Titleチェック
      if (!TitleSceneCheck())
      {
        // IsStaging is true for every environment except Production, so this error is logged in
        // all non-production builds.
        if(GlobalSettings.IsStaging){ Debug.LogError("TitleSceneCheckError!!!"); }
        // SaveTitleCheckStatus has already run, and the Title scene passes the check by name. Any
        // other scene that fails is replaced by Title, with no parameters and no transition.
        SceneManager.Instance.Load(SceneManager.SceneName.Title, new Dictionary<string, object> { }, SceneManager.SceneAnimation.None, null);
      }
    }

    void Start() {

    }

    #region initialize

    public void InitDataManagers(bool reload = false, Action<Exception> onError = null, Action onComplete = null, ProgressContext progress = null, bool isCheckPlayerOnly = false) {

      // A no-op progress context is created when none is given, so the coroutine below always has
      // something to notify.
      if (progress == null) {
        // 10.4 進捗管理
        progress = new ProgressContext((float value) => {
        });
      }

      // The progress coroutine notifies elapsed whole seconds against this added maximum.
      progress.AddMaxValue(60L);

      // 10.4 進捗管理コルーチン
      Support.Instance.StartCoroutine(AboutProgressStart(progress));
      // 10.4 各マネージャ取得
      ServerMasterManager.Instance.Init(reload, onError, null, progress);
      // ManekinManager is always checked, while UserDataManager loads only in the normal mode.
      // CheckDataManagersInit waits on the pair that matches the mode.
      ManekinManager.Instance.Check(onError, null, isCheckPlayerOnly);
      if(CheckUserDataFlag()) { UserDataManager.Instance.Init(reload, onError, null, progress); }

      // 10.4 各データマネージャとマネキンマネージャが取得が完了した場合
      CoroutineCommon.WaitForCondition(
        CheckDataManagersInit,
        () => {
          // onComplete runs once the readiness test passes. Errors reach the caller only through
          // onError, which each manager receives directly.
          if (onComplete != null) {
            onComplete();
          }
        }
      );
    }

    /// <summary>
    /// 10.4 進捗管理フローコルーチン
    /// </summary>
    /// <param name="progress">Progress.</param>
    private IEnumerator AboutProgressStart(ProgressContext progress) {

      // 10.4 開始日時
      DateTime startDt = DateTime.Now;

      // 10.4 各データマネージャとマネキンマネージャが取得が完了するまで
      while (!CheckDataManagersInit()) {
        // 10.4 0.5秒待機 
        yield return new WaitForSeconds(0.5f);
        // 10.4 終了日時
        DateTime endDt = DateTime.Now;
        // 10.4 経過日時
        TimeSpan ts = endDt - startDt;

        // Elapsed time is truncated, so after 2.5 seconds this notifies 2, and the notified value
        // never decreases.
        long nextValue = (long)ts.TotalSeconds;
        // 10.4 進捗管理
        progress.Notify(nextValue);
      }
    }

    /// <summary>
    /// 10.4 各マスター確認
    /// </summary>
    /// <returns><c>true</c>, if data managers init was checked, <c>false</c> otherwise.</returns>
    public static bool CheckDataManagersInit() {
      // 10.4 ダミーモード
      if(CheckUserDataFlag()) {
      // In the normal mode, both the server master data and the user data must be loaded.
      return
      ApplicationMonoBehaviour<ServerMasterManager>.Instance.IsInit()
      && ApplicationMonoBehaviour<UserDataManager>.Instance.IsInit()
      ;
      }else{
      // In the dummy mode, user data is skipped and the test waits on ManekinManager.IsOthersInit
      // instead.
      return
      ApplicationMonoBehaviour<ServerMasterManager>.Instance.IsInit()
      && ApplicationMonoBehaviour<ManekinManager>.Instance.IsOthersInit()
      ;
      }
    }

    public static IEnumerator StartInitialize(bool isReload, Action onCompleted, Action<Exception> onError, ProgressContext progress, bool isCheckPlayerOnly = false) {

      // The error callback captures its argument in ex. A later error replaces an earlier one, but
      // the wait below ends at the first.
      Exception ex = null;
      Support.Instance.InitDataManagers(isReload, e => {
        Debug.Log("InitDataManagers:Error");
        ex = e;
      }, null, progress, isCheckPlayerOnly);

      // 10.4 エラーまたは初期化完了まで待機
      yield return new WaitUntil(()=> ex != null || CheckDataManagersInit());

      // Only one of the two callbacks runs, and an error wins even if loading also finished by the
      // same frame.
      if (ex != null) {
        if (onError != null) {
          onError(ex);
        }
      } else {
        if (onCompleted != null) {
          onCompleted();
        }
      }
    }

    #endregion   
    /// <summary>
    /// 10.4　Titleチェック
    /// </summary>
    /// <returns></returns>
    public static bool TitleSceneCheck() {

      // 10.4 ダミーモード通過
      if(!CheckUserDataFlag() || !ApplicationMonoBehaviour<UserDataManager>.Instance.IsInit()) { return true;}

      // 10.4 起動シーンがTitleならサーバーチェックを通過
      if(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Title") { return true; }

      // 10.4 現在日時
      DateTime nowDt = DateTime.Now;
      // 10.4 最終起動時の日にち
      int latestCheckDate = PlayerPrefs.GetInt(LatestCheckDateKey, -10);
      // 10.4 最終起動時の日にちのランダム値
      int checkTime = PlayerPrefs.GetInt(CheckTimeKey, UnityEngine.Random.Range(-3600, 4800));// 10.4 -1時間~+1時間20分

      // The default of -10 marks a missing stamp, which fails the check and forces a return to
      // Title.
      if (latestCheckDate < 0) {

        return false;

      } else {

        // 10.4 日にち差
        int dateGap =  nowDt.DayOfYear - latestCheckDate;

        // 10.4 前日以前
        if (dateGap > 1) {
          return false;
        }

        // 10.4 翌日だったら
        if (dateGap > 0) {
          // 10.4 ★AM4:00にDay切り替え★
          if (nowDt.TimeOfDay.TotalSeconds > 14400 + checkTime) {
            // The cutoff is 14400 seconds (4:00) plus the stored offset, which Random.Range draws
            // from -3600 up to 4799. With an offset of 1800, a launch on the next day fails after
            // 4:30.
            return false;
          }
        }
      }
      // A launch on the same day passes, and so does one on the next day before the shifted
      // cutoff.
      return true;
    }

    public static void SaveTitleCheckStatus() {

      if(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Title") {

        // 10.4 現在日時
        DateTime nowDt = DateTime.Now;
        // 10.4 Dayを一日単位で数字化を取得
        int latestCheckDate = nowDt.DayOfYear;
        // 10.4 ランダムチェック値
        int checkTime = UnityEngine.Random.Range(-3600, 4800);// 10.4 -1時間~+1時間20分

        // Both values are written and saved together. Clearing the startup guard then makes the
        // next StartUpCheck send its request again.
        PlayerPrefs.SetInt(LatestCheckDateKey, latestCheckDate);
        PlayerPrefs.SetInt(CheckTimeKey, checkTime);
        PlayerPrefs.Save();

        latestStartUpCheck = -1;
      }
    }

    /// <summary>
    /// 10.4　スタートアップ起動日チェック
    /// </summary>
    /// <param name="onComplete"></param>
    public static int latestStartUpCheck = -1;
    public static void StartUpCheck(Action onComplete) {

      // Every exit path, including a failed request, ends in this wrapper, so the caller's
      // onComplete always runs.
      Action _onComplete = () => {
        if (onComplete != null) { onComplete(); }
      };

      // 10.4 起動シーン
      string activeSceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

      // 10.4 通過判定
      if(
        !CheckUserDataFlag()
        || !ApplicationMonoBehaviour<UserDataManager>.Instance.IsInit()
        || String.IsNullOrEmpty(activeSceneName)
        || BaseBrain<TitleBrain>.nonStoryTarget.Contains(activeSceneName)
      ) { _onComplete(); return; }

      // 10.4 現在日時
      DateTime nowDt = DateTime.Now;
      // 10.4 ストーリー通過日が当日は通過
      if (latestStartUpCheck == nowDt.DayOfYear) { _onComplete(); return; }

      // 10.4 起動時間保存
      latestStartUpCheck = nowDt.DayOfYear;
      // 10.4 StartUpDao
      StartUpDao startUpDao = new StartUpDao();
      // The day is recorded before the request returns, so further calls on the same day complete
      // immediately, even while the request is in flight.
      startUpDao.Request(() => {
        _onComplete();
        
      }, (error)=>{
        // Clearing the guard on error lets the next call retry the request.
        latestStartUpCheck = -1;
        _onComplete();
      });
    }

    /// <summary>
    /// 10.4　データマネージャーリフレッシュ
    /// </summary>
    public static void RefreshDataManagers() {
    }

  }

}
