/*
 * Calls into Java code on Android through the activity of the running UnityPlayer. Nearly every
 * method reads currentActivity from a shared AndroidJavaClass and calls a Java method on it by
 * name, so the Java side must provide each of those names. Device-token calls do nothing on beta
 * builds. Texture decoding passes raw bytes and a GameObject and method name to Java, and texId
 * ties that request to the later flush and release calls. Memory use comes from a separate Java
 * class through a static call.
 */
using UnityEngine;

using Debug = UnityEngine.Debug;

using JsonFx.Json;
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Models;

// ColomeNativePluginの機能を呼ぶためのストレートなメソッドとプロパティ定義
// 親クラスに関係なく常に一箇所に同じコードを配置しておくこと
namespace Selririx.Pocoran.Util {
        internal class ColomePluginUtil {

                /// <summary>
                /// A static field, created on first use of the class and shared by every method
                /// that reads currentActivity; GetBundleVersion declares a local jc that shadows
                /// it.
                /// </summary>
                static AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");

                #region デバイストークン

                public static void SetApiHost(string host) {
                        AndroidJavaObject currentActivity = jc.GetStatic<AndroidJavaObject> ("currentActivity");
                        // The host string is passed to Java as it is, with no check.
                        currentActivity.Call ("setApiHost", host);
                }

                public static string CallPullLastUrl() {
                        AndroidJavaObject currentActivity = jc.GetStatic<AndroidJavaObject> ("currentActivity");
                        return currentActivity.Call<string> ("pullLastUrl");
                }
                public static string CallGetDeviceToken() {
                        if (GlobalSettings.IsBeta) {
                                // Beta builds get an empty string instead of null, so callers can
                                // tell "no token" by checking for empty.
                                return string.Empty;
                        }

                        AndroidJavaObject currentActivity = jc.GetStatic<AndroidJavaObject> ("currentActivity");
                        // The GCM project id is passed along for the Java side to request the
                        // token with.
                        return currentActivity.Call<string> ("getDeviceToken", GlobalSettings.GcmProjectId);
                }

                public static void CallDeleteDeviceToken() {

                        if (GlobalSettings.IsBeta)
                                return;


                        AndroidJavaObject currentActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");
                        currentActivity.Call("deleteDeviceToken");
                }

                #endregion

                #region テクスチャ非同期ロード

                /// <summary>
                /// Returns the bool from Java's decodeImageAsync. The GameObject and method names
                /// are handed over as strings, so renaming the receiving object or method breaks
                /// the link without any compile error.
                /// </summary>
                public static bool CallDecodeImageAsync(int texId, byte[] bytes, string gameObjectName, string methodName) {
                        Debug.Log ("___ CallDecodeImageAsync texId = " + texId + ", gameObjectName = " + gameObjectName + ", methodName = " + methodName);
                        AndroidJavaObject currentActivity = jc.GetStatic<AndroidJavaObject> ("currentActivity");
                        return currentActivity.Call<bool> ("decodeImageAsync", texId, bytes, gameObjectName, methodName);
                }

                public static void CallFlushToTexture(int texId) {
                        Debug.Log ("__ CallFlushToTexture !!");
                        AndroidJavaObject currentActivity = jc.GetStatic<AndroidJavaObject> ("currentActivity");
                        // Takes the same texId that was given to CallDecodeImageAsync.
                        currentActivity.Call ("flushToTexture", texId);
                }

                public static void CallReleaseImage(int texId) {
                        Debug.Log ("___ CallReleaseImage texId = " + texId);
                        AndroidJavaObject currentActivity = jc.GetStatic<AndroidJavaObject> ("currentActivity");
                        // Java returns a bool here, but this method throws the result away.
                        currentActivity.Call<bool> ("releaseImage", texId);
                }

                public static void CallReleaseAllImage() {
                        Debug.Log ("___ CallReleaseAllImage");
                        AndroidJavaObject currentActivity = jc.GetStatic<AndroidJavaObject> ("currentActivity");
                        currentActivity.Call ("releaseAllImage");
                }

                #endregion

                #region ローカルバージョン

                /// <summary>
                /// バンドルバージョンを取得（ローカルバージョンを取得する際にも利用）
                /// </summary>
                /// <returns></returns>
                public static string GetBundleVersion() {
                        string bvStr = "0.0.0";

                        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                        // Walks from the activity to the application context, then to the
                        // PackageManager, because version data comes from package info.
                        AndroidJavaObject context = jc.GetStatic<AndroidJavaObject>("currentActivity").Call<AndroidJavaObject>("getApplicationContext");

                        AndroidJavaObject packageManager = context.Call<AndroidJavaObject>("getPackageManager");

                        //バージョン情報の取得はPackageManagerから
                        AndroidJavaObject packageInfo = packageManager.Call<AndroidJavaObject>("getPackageInfo", context.Call<string>("getPackageName"), 0);

                        //PackageInfoにバージョンコードはconstとして定義されている
                        bvStr = packageInfo.Get<string>("versionName");

                        return bvStr;
                }

                #endregion

                #region プッシュバッヂ通知

                public static void ClearBadges() {
                }
				/// <summary>
				/// 使用メモリを取得
				/// </summary>
				/// <returns>使用メモリ(MByte)</returns>
				public static long GetUsedMemoryMB()
				{
					long ret = 0;
					try
					{
						
						// The using block disposes the Java class reference once the call returns.
						using(AndroidJavaClass core = new AndroidJavaClass("jp.selririx.colome.lib.ColomeNativePlugin"))
						{
								ret = core.CallStatic<long>("getUsedMemorySize");
								// Divides the Java value by 1024 once, with integer division, e.g.
								// 524288 becomes 512 and 1023 becomes 0.
								ret = ret / 1024L;
						}
					}
					catch {
						// Any failure returns -1, which callers can tell apart from a real reading
						// of 0.
						ret = -1;
					}
					return ret;
				}


				#endregion
        }


}
