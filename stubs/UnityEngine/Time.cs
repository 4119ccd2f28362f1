// Stand-in for the Unity engine (UnityEngine.Time): not the engine; the clock that StandIn.EngineLoop advances by a fixed
// step each frame (deterministic: real time is not read), for the program's code.
namespace UnityEngine
{
    public static class Time
    {
        // inside FixedUpdate, time and deltaTime read as fixedTime and fixedDeltaTime, as in Unity
        static float s_Time, s_Delta;
        public static float time { get { return inFixedTimeStep ? fixedTime : s_Time; } internal set { s_Time = value; } }
        public static float deltaTime { get { return inFixedTimeStep ? fixedDeltaTime : s_Delta; } internal set { s_Delta = value; } }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
        internal static float levelLoadTime;
        public static float fixedTime { get; internal set; }
        public static float fixedUnscaledTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        public static int captureFramerate { get; set; }
        public static bool inFixedTimeStep { get; internal set; }

        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            unscaledTime += step;
            realtimeSinceStartup += step;
            s_Delta = step * timeScale;
            s_Time += s_Delta;
        }
        internal static void Reset()
        {
            inFixedTimeStep = false;
            s_Time = s_Delta = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = fixedTime = fixedUnscaledTime = levelLoadTime = 0f;
            fixedDeltaTime = 0.02f; timeScale = 1f; frameCount = 0; captureFramerate = 0;
        }
    }
}
