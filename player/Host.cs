// The host's part of the start, as Unity does it for this game: the game server stand-in on a data folder, the device's
// storage, each scene name registered with the brain it holds, the scene Splash loaded, and frames run. Then the device's
// screen and touch: what is shown (Look) and a tap on a named object (Tap).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Pocoran.StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Pocoran.Player
{
    public static class Host
    {
        public const string FirstScene = "Splash";

        public static GameServer Server { get; private set; }

        // Starts the server stand-in on serverData and the engine on the storage folder (a new empty one when null).
        public static void Start(string serverData, string storage)
        {
            Server = GameServer.Start(serverData);
            Environment.SetEnvironmentVariable("STANDIN_HTTP_BASE", Server.BaseUrl);
            if (storage == null)
            {
                storage = Path.Combine(Path.GetTempPath(), "pocoran-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(storage);
            }
            Environment.SetEnvironmentVariable("STANDIN_DATA", storage);
            EngineLoop.Reset();
            RegisterScenes();
            UnityEngine.SceneManagement.SceneManager.LoadScene(FirstScene);
        }

        public static void Stop()
        {
            EngineLoop.Reset();
            if (Server != null) Server.Stop();
            Server = null;
        }

        // Each scene holds the brain named after it (Title: TitleBrain, Room: RoomBrain...); Splash holds SplashScreenBrain.
        public static void RegisterScenes()
        {
            var brains = typeof(Selririx.Pocoran.Brain.SplashScreenBrain).Assembly.GetTypes()
                .Where(t => t.IsSubclassOf(typeof(MonoBehaviour)) && !t.IsAbstract && !t.IsGenericTypeDefinition && t.Name.EndsWith("Brain"))
                .OrderBy(t => t.FullName);
            UnityEngine.SceneManagement.SceneManager.RegisterScene(FirstScene, typeof(Selririx.Pocoran.Brain.SplashScreenBrain));
            var named = new HashSet<string> { FirstScene };
            foreach (var brain in brains)
            {
                string scene = brain.Name.Substring(0, brain.Name.Length - "Brain".Length);
                if (scene.Length > 0 && named.Add(scene)) UnityEngine.SceneManagement.SceneManager.RegisterScene(scene, brain);
            }
        }

        public static string ActiveScene { get { return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name; } }

        // The active objects, each with its text where it shows one; the ones a tap reaches are marked.
        public static string Look()
        {
            var sb = new StringBuilder();
            sb.AppendLine("scene: " + ActiveScene);
            foreach (var root in Roots()) Describe(root, 0, sb);
            return sb.ToString();
        }

        static IEnumerable<GameObject> Roots()
        {
            return EngineLoop.LiveGameObjects().Where(g => g.transform.parent == null && g.activeInHierarchy && (g.hideFlags & HideFlags.HideInHierarchy) == 0);
        }

        static void Describe(GameObject obj, int depth, StringBuilder sb)
        {
            // the parts the object has (asking a blank object for a part it lacks would make one)
            var parts = obj.GetComponents<Component>();
            var text = parts.OfType<Text>().Select(t => t.text).FirstOrDefault(t => !string.IsNullOrEmpty(t));
            bool tappable = parts.Any(c => c is IPointerClickHandler || c is IPointerDownHandler || c is IPointerUpHandler);
            if (depth == 0 || text != null || tappable)
            {
                sb.Append(new string(' ', depth * 2)).Append(obj.name);
                if (tappable) sb.Append(" [tap]");
                if (text != null) sb.Append(" \"").Append(text.Replace("\n", "\\n")).Append('"');
                sb.AppendLine();
            }
            foreach (Transform child in obj.transform)
                if (child.gameObject.activeSelf) Describe(child.gameObject, depth + 1, sb);
        }

        // Taps the active object so named; false when none is shown. The name may be a path of names (Popup(Clone)/btn),
        // as many objects share a name: the last names the object, the ones before it the objects above it.
        public static bool Tap(string name)
        {
            var target = Find(name);
            if (target == null) return false;
            StandInPointer.Click(target);
            return true;
        }

        // A long press on the active object so named: the pointer stays down for the given frames, then comes up.
        public static bool Hold(string name, int frames)
        {
            var target = Find(name);
            if (target == null) return false;
            StandInPointer.Down(target);
            EngineLoop.RunFrames(frames);
            StandInPointer.Up();
            return true;
        }

        // A drag from the active object so named to another: pressed on the first, moved over the frames to where the
        // second shows, and released over it (a drop there).
        public static bool Drag(string from, string to, int frames)
        {
            var source = Find(from);
            var target = Find(to);
            if (source == null || target == null) return false;
            Vector2 start = StandInPointer.ScreenPointOf(source), end = StandInPointer.ScreenPointOf(target);
            StandInPointer.Down(source, start);
            for (int i = 1; i <= frames; i++)
            {
                StandInPointer.Move(Vector2.Lerp(start, end, (float)i / frames));
                EngineLoop.RunFrames(1);
            }
            StandInPointer.Up(target);
            return true;
        }

        static GameObject Find(string path)
        {
            var names = path.Split('/');
            return EngineLoop.LiveGameObjects().FirstOrDefault(g => g.activeInHierarchy && Named(g.transform, names));
        }

        static bool Named(Transform t, string[] names)
        {
            for (int i = names.Length - 1; i >= 0; i--, t = t.parent)
                if (t == null || t.name != names[i]) return false;
            return true;
        }
    }
}
