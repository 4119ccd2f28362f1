// Stand-in for the Unity engine (Screen, SystemInfo, QualitySettings, Profiler, LayerMask, Random...):
// not the engine; device values that the player or a test may set, and a seeded random source, for the program's code.
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Gives fixed device values and a seeded random source in place of the engine's. Screen width
    /// and height start at 750 by 1334 and can be assigned here, though Unity's are read-only.
    /// </summary>
    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }
    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }
    public enum OperatingSystemFamily { Other = 0, MacOSX = 1, Windows = 2, Linux = 3 }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 750;
        public static int height { get; set; } = 1334;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
        static int s_Level = 2;
    }
    public enum ShadowQuality { Disable = 0, HardOnly = 1, All = 2 }

    [Serializable]
    public struct LayerMask
    {
        int m_Mask;
        static readonly string[] s_Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        public static int NameToLayer(string name) { int i = Array.IndexOf(s_Names, name); return name == "" ? -1 : i; }
    }

    public static class Random
    {
        /// <summary>
        /// Seed 0 repeats the same sequence on every run, unlike Unity's Random.
        /// </summary>
        static System.Random s_Rng = new System.Random(0);
        public static float value { get { return (float)s_Rng.NextDouble(); } }
        public static float Range(float min, float max) { return min + (float)s_Rng.NextDouble() * (max - min); }
        public static int Range(int min, int max) { return max <= min ? min : s_Rng.Next(min, max); }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
namespace UnityEngine
{
    public static class Profiler
    {
        public static long GetTotalReservedMemoryLong() { return System.GC.GetTotalMemory(false) * 2; }
        public static long GetTotalAllocatedMemoryLong() { return System.GC.GetTotalMemory(false); }
        public static long GetMonoUsedSizeLong() { return System.GC.GetTotalMemory(false); }
        public static long GetMonoHeapSizeLong() { return System.GC.GetTotalMemory(false) * 2; }
        public static uint GetTotalReservedMemory() { return (uint)GetTotalReservedMemoryLong(); }
        public static uint GetTotalAllocatedMemory() { return (uint)GetTotalAllocatedMemoryLong(); }
        public static uint GetMonoUsedSize() { return (uint)GetMonoUsedSizeLong(); }
        public static uint GetMonoHeapSize() { return (uint)GetMonoHeapSizeLong(); }
    }
}
