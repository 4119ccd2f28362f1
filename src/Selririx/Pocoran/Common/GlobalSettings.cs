/*
 * Central static settings: resource folder paths, sorting layer and preference key names, and
 * per-environment endpoints and keys. One private env field drives every switch, and it reads
 * Production unless DebugSetEnvironment changes it. The getters read env on each access, so a
 * change takes effect on the next read. In each switch, the default branch shares the Production
 * value.
 */
using UnityEngine;
using Selririx.Pocoran.Util;

namespace Selririx.Pocoran.Common {

  public static class GlobalSettings {

    public enum Env {
      Development,
      Development2,
      Staging,
      Production
    }

    public const string ApplicationName = "colome";
    /// <summary>
    /// Starts as Production; only DebugSetEnvironment writes it.
    /// </summary>
    private static Env env = Env.Production;

    public static readonly string ChildlockPassFileName = "ChildlockPass";


    //  外出イベント
    public static readonly string QuestObstaclePath = "Prefabs/Outing/Obstacle/";
    /// <summary>
    /// Like the other folder paths here, this ends with a slash, so a name appended to it falls
    /// inside the folder. OutingPlayerPrefabPath instead names one prefab.
    /// </summary>
    public static readonly string QuestSelectPath = "Prefabs/Outing/Select/";

    public static readonly string QuestImagePath = "Images/Quest/";
    public static readonly string QuestBackgroundPath = "Images/Quest/Background/";
    public static readonly string QuestFieldDataPath = "Data/Quest/Field/";
    public static readonly string QuestObstacleDataPath = "Data/Quest/Obstacle/";

    // 外出プレイヤー用
    public static readonly string OutingPlayerPrefabPath = "Prefabs/Outing/PlayerPool/OutingPlayer";

    // 外出ごはん用
    public static readonly string QuestFoodDataPath = "Data/Quest/Food/";

    // 外出アクション用
    public static readonly string QuestActionObjectDataPath = "Data/Quest/ActionObject/";

    // 外出ギミック用
    public static readonly string QuestGimmickPrefabPath = "Prefabs/Outing/Gimmick/";

    public static readonly string BackgroundSortingLayer = "Background";
    public static readonly string GridTileSortingLayer = "GridTile";

    public static readonly int IsometricSpanOfIsland = 28;

    public static readonly string KeyPowerSave = "PowerSave";
    public static readonly string KeyLowCapacityMode = "LowCapacityMode";

    public static readonly int TutorialMaxLevel = 7;

    public static bool IsStaging {
      get {
        // This is true for both development environments as well as Staging, so code gated on
        // IsStaging also runs in development builds.
        return env != Env.Production;
      }
    }

    public static bool IsDevelopment {
      get {
        // Covers only the two development environments.
        return env == Env.Development || env == Env.Development2;
      }
    }

    /// <summary>
    /// The version is read from the bundle through the plugin on every access and is not cached.
    /// </summary>
    public static string ApplicationVersion {
      get {

      // 10.4 バンドル取得
      return ColomePluginUtil.GetBundleVersion();
      }
    }

    public static string PhotonRoomVersion {
      get {
        return "10.0";
      }
    }

    public static string StoreURL {
      get {
        // The Android update path is appended to whichever host ApiEndPointUrl returns, so this
        // follows the environment.
        string path = GlobalSettings.ApiEndPointUrl;
        path += "/update/android";
        return path;
      }
    }

    public static bool IsBeta {
      get {
        return false;
      }
    }

    public static string ApiEndPointUrl {
      get {
        // Each environment has its own API host, and an unlisted value falls through to the
        // Production host.
        switch (env) {
          case Env.Development:
            return "https://api-dev1.dev.example";

          case Env.Development2:
            return "https://api-test2.test.example";

          case Env.Staging:
            return "https://api-test.test.example";

          case Env.Production:
          default:
            return "https://api.app.example";
        }
      }
    }

    // サーバーリリース時とあわせて変える
    public static bool IsUseApiSign {
      get {
        // Fixed at true, whatever the environment.
        return true;
      }
    }
    public static string ApiSignSecretKey {
      get {

        // Both development environments share one signing key, while Staging and Production each
        // have their own.
        switch (env) {
          case Env.Development:
          case Env.Development2:
            return "YOUR_DEV_API_SIGN_SECRET";

          case Env.Staging:
            return "YOUR_STAGING_API_SIGN_SECRET";

          case Env.Production:
          default:
            return "YOUR_PRODUCTION_API_SIGN_SECRET";
        }
      }
    }
 
    public static string AuthUrl {
      get {
        switch (env) {
          case Env.Development:
            return "https://auth-dev1.dev.example";

          case Env.Development2:
            return "https://auth-test2.test.example";

          case Env.Staging:
            return "https://auth-test.test.example";

          case Env.Production:
          default:
            return "https://auth.app.example";
        }
      }
    }

    public static string PaymentUrl {
      get {

        switch (env) {
          case Env.Development:
            return "https://payment-dev1.dev.example";

          case Env.Development2:
            return "https://payment-test2.test.example";

          case Env.Staging:
            return "https://payment-test.test.example";

          case Env.Production:
          default:
            return "https://payment.app.example";
        }
      }
    }

    // 通常リソースURL
    public static string CloudFrontUrl {
      get {

        // The two development environments share one CDN host.
        switch (env) {
          case Env.Development:
          case Env.Development2:
            return "https://cdn-dev.example";

          case Env.Staging:
            return "https://cdn-test.example";

          case Env.Production:
          default:
            return "https://cdn.example";
        }
      }
    }

    // 通常リソースURL ※SSL無し
    public static string CloudFrontNotSSLUrl {
      get {

        // These are the same hosts as CloudFrontUrl, but over plain HTTP.
        switch (env) {
          case Env.Development:
          case Env.Development2:
            return "http://cdn-dev.example";

          case Env.Staging:
            return "http://cdn-test.example";

          case Env.Production:
          default:
            return "http://cdn.example";
        }
      }

    }

    // ウェブサイトURL
    public static string WebSiteUrl {
      get {
        switch (env) {
          case Env.Development:
          case Env.Development2:
            return "https://test2.test.example";

          case Env.Staging:
            return "https://test.test.example";

          case Env.Production:
          default:
            return "https://app.example";
        }
      }
    }

    public static string GcmProjectId {
      get {
        switch (env) {
          case Env.Development:
          case Env.Development2:
            return "YOUR_DEV_GCM_PROJECT_ID";

          case Env.Staging:
            return "YOUR_STAGING_GCM_PROJECT_ID";

          case Env.Production:
          default:
            return "YOUR_PRODUCTION_GCM_PROJECT_ID";
        }
      }
    }

    public static void DebugSetEnvironment(Env env) {
      // Changing env here switches every environment-dependent getter at once, including IsStaging
      // and IsDevelopment.
      GlobalSettings.env = env;
    }

    public static Env GetEnvironment() {
      return env;
    }


    public static string GetNaviPrefabPath() {
      // Like the folder paths above, this is returned with a trailing slash.
      return "Prefabs/Navi/";
    }
  }
}
