/*
 * Holds process-wide values that are computed once, when the class is first used: the build
 * environment, the runtime platform, the screen size at that moment, a fixed 1080 by 1920 canvas
 * size and a newline.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using Selririx.Pocoran.Common;

namespace Selririx.Pocoran.Util
{
        public static class ColomeConst {
                public static readonly bool IsRelease = GlobalSettings.GetEnvironment() == GlobalSettings.Env.Production;
                /// <summary>
                /// True for every environment other than Production, so any non-production build
                /// counts as debug.
                /// </summary>
                public static readonly bool IsDebug = !IsRelease;
                public static readonly bool IsAndroid = Application.platform == RuntimePlatform.Android;
                public static readonly bool IsIOS = Application.platform == RuntimePlatform.IPhonePlayer;
                public static readonly bool IsPhone = IsAndroid || IsIOS;
                public static readonly bool IsEditor = Application.platform == RuntimePlatform.OSXEditor ||
                        Application.platform == RuntimePlatform.WindowsEditor;
                /// <summary>
                /// Screen.width and Screen.height are read only once, so later resolution or
                /// orientation changes never show up in these two fields.
                /// </summary>
                public static readonly int ScreenWidth = Screen.width;
                public static readonly int ScreenHeight = Screen.height;
                public static readonly int CanvasWidth = 1080;
                public static readonly int CanvasHeight = 1920;
                public static readonly char NLC = '\n';
                public static readonly string NL = NLC.ToString();
        }

}
