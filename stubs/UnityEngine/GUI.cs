// Stand-in for the Unity engine (UnityEngine.GUI, UnityEngine.Event): not the engine; the immediate-mode GUI draws nothing
// and no OnGUI pass runs, so Event.current stays null as outside OnGUI.
namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Used = 12, Ignore = 11 }

    public sealed class Event
    {
    }

    public static class GUI
    {
        public static void Label(Rect position, string text) { }
    }
}
