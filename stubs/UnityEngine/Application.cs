// Stand-in for the Unity engine (UnityEngine.Application and its enums): not the engine; paths under the folder named by
// the setting STANDIN_DATA (else a new temporary folder), the platform and settings the code reads, OpenURL (recorded)
// and Quit (a flag that the player reads), for the program's code.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32
    }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18
    }
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }
    public enum ApplicationInstallMode { Unknown, Store, DeveloperBuild, Adhoc, Enterprise, Editor }

    public static class Application
    {
        static string s_Root;
        // The stand-in's data folder (STANDIN_DATA or a new temporary folder, read again after EngineLoop.Reset); the
        // paths below lie under it.
        public static string StandInDataRoot
        {
            get
            {
                if (s_Root == null)
                {
                    var env = Environment.GetEnvironmentVariable("STANDIN_DATA");
                    s_Root = !string.IsNullOrEmpty(env) ? Path.GetFullPath(env) : Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N").Substring(0, 8));
                    Directory.CreateDirectory(s_Root);
                }
                return s_Root;
            }
        }
        static string Sub(string name) { var p = Path.Combine(StandInDataRoot, name); Directory.CreateDirectory(p); return p; }
        public static string persistentDataPath { get { return Sub("persistent"); } }
        public static string dataPath { get { return Sub("data"); } }
        public static string streamingAssetsPath { get { return Sub("streaming"); } }
        public static string temporaryCachePath { get { return Sub("cache"); } }

        /// <summary>
        /// Unlike Unity, where platform, version and identifier are read-only and come from the
        /// build, this stub lets any code set them, and they start as Android, 1.0.0 and this
        /// identifier whatever the host is.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static string version { get; set; } = "1.0.0";
        public static string identifier { get; set; } = "jp.selririx.pocoran";
        public static int targetFrameRate { get; set; } = -1;

        // Stand-in only: the URLs given to OpenURL, and whether Quit was called.
        public static readonly List<string> OpenedUrls = new List<string>();
        public static bool QuitRequested { get; private set; }
        public static void OpenURL(string url) { OpenedUrls.Add(url); Debug.Log("OpenURL " + url); }
        public static AsyncOperation LoadLevelAsync(string name) { return SceneManagement.SceneManager.LoadSceneAsync(name); }

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        public static event Action<bool> focusChanged;
        public static event Action lowMemory;

        [ThreadStatic] static bool s_InLog;
        internal static void RaiseLog(string msg, string stack, LogType type)
        {
            if (s_InLog) return;
            s_InLog = true;
            try
            {
                var t = logMessageReceivedThreaded; if (t != null) t(msg, stack, type);
                var h = logMessageReceived; if (h != null && EngineLoop.IsFrameThread) h(msg, stack, type);
            }
            catch (Exception) { }
            finally { s_InLog = false; }
        }
        internal static void Reset() { QuitRequested = false; OpenedUrls.Clear(); s_Root = null; }
    }
    public enum UserAuthorization { WebCam = 1, Microphone = 2 }
}
