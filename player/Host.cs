// The host's part of the start, as Unity does it for this game: the game server stand-in on a data folder, the device's
// storage, each scene name registered with the brain it holds, the scene Splash loaded, and frames run. Then the device's
// screen and touch: what is shown (Look, with a shown web view's page and its links) and a tap on a named object or link (Tap).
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

        // The device's push notification token (the device has registered for push).
        public const string DeviceToken = "pocoran-device-token";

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
            AndroidJavaObject.Host.DeviceToken = DeviceToken;
            RegisterScenes();
            UnityEngine.SceneManagement.SceneManager.LoadScene(FirstScene);
        }

        public static void Stop()
        {
            EngineLoop.Reset();
            if (Server != null) Server.Stop();
            Server = null;
        }

        // Each scene holds the brain named after it (Title: TitleBrain, Room: RoomBrain...); Splash holds SplashScreenBrain, field OutingBrain.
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
            // The outing's scene is named "field" (PhotonUtil.LoadLevel) and held OutingBrain.
            UnityEngine.SceneManagement.SceneManager.RegisterScene("field", typeof(Selririx.Pocoran.Brains.OutingBrain));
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
            // what the object holds (asking a blank object for a Text would make it one)
            var parts = obj.GetComponents<Component>();
            var text = parts.OfType<Text>().Select(t => t.text).FirstOrDefault(t => !string.IsNullOrEmpty(t));
            bool tappable = parts.Any(c => c is IPointerClickHandler || c is IPointerDownHandler || c is IPointerUpHandler);
            if (depth == 0 || text != null || tappable)
            {
                sb.Append(new string(' ', depth * 2)).Append(obj.name);
                if (tappable) sb.Append(" [tap]");
                if (text != null) sb.Append(" \"").Append(text.Replace("\n", "\\n")).Append('"');
                var slider = obj.GetComponents<Component>().OfType<Slider>().FirstOrDefault();
                if (slider != null) sb.Append(" value ").Append(slider.value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                sb.AppendLine();
            }
            var page = obj.GetComponents<Component>().OfType<UniWebView>().FirstOrDefault();
            if (page != null && page.IsShowing)
            {
                var title = System.Text.RegularExpressions.Regex.Match(page.StandInPageText, "<title>(.*?)</title>").Groups[1].Value;
                sb.Append(new string(' ', depth * 2 + 2)).Append("page \"").Append(page.currentUrl).Append("\" \"").Append(title).AppendLine("\"");
                foreach (var link in Links(page))
                    sb.Append(new string(' ', depth * 2 + 4)).Append(link.Key).Append(" [tap] -> ").AppendLine(link.Value);
            }
            foreach (Transform child in obj.transform)
                if (child.gameObject.activeSelf) Describe(child.gameObject, depth + 1, sb);
        }

        // Taps the active object so named; false when none is shown. The name may be a path of names (Popup(Clone)/btn),
        // as many objects share a name: the last names the object, the ones before it the objects above it. A tap on an
        // object that handles no pointer is a touch of the screen where it shows, which the code reads itself (Input).
        public static bool Tap(string name)
        {
            var target = Find(name);
            if (target == null) return FollowLink(name);
            if (ExecuteEvents.GetEventHandler<IPointerClickHandler>(target) == null && ExecuteEvents.GetEventHandler<IPointerDownHandler>(target) == null)
            {
                Vector2 at = StandInPointer.ScreenPointOf(target);
                Input.PressMouse(0, at);
                Input.ReleaseMouse(0, at);
            }
            StandInPointer.Click(target);
            return true;
        }

        // A tap on the screen at a point (x from the left, y from the bottom) where no object is shown: the ground of a field.
        // The touch goes down there for a frame, then up.
        public static void TapAt(Vector2 screen)
        {
            StandInPointer.Down(null, screen);
            EngineLoop.RunFrames(1);
            StandInPointer.Up(null);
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

        // Real time passing on the device: frames run at their pace (one each Step of the clock) for the given seconds, so that
        // what the code times by the clock (DateTime.Now: the figure's walk on the field) goes on as it does on the device.
        public static void Wait(double seconds)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            for (int frame = 1; clock.Elapsed.TotalSeconds < seconds; frame++)
            {
                EngineLoop.RunFrames(1);
                double ahead = frame * EngineLoop.Step - clock.Elapsed.TotalSeconds;
                if (ahead > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(ahead));
            }
        }

        // Types the text into the shown input field so named (it takes the text and is left), as the device's keyboard does.
        public static bool Type(string name, string text)
        {
            var target = Find(name);
            if (target == null) return false;
            StandInPointer.Type(target, text);
            return true;
        }

        // Moves the shown slider so named to the value, as the user's drag along it does; false when none is shown.
        public static bool Slide(string name, float value)
        {
            var target = Find(name);
            var slider = target == null ? null : target.GetComponents<Component>().OfType<Slider>().FirstOrDefault();
            if (slider == null) return false;
            slider.value = value;
            return true;
        }

        // The links of a web view's page (their text and address), as the page shows them.
        static IEnumerable<KeyValuePair<string, string>> Links(UniWebView page)
        {
            foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(page.StandInPageText,
                "<a\\s[^>]*href=\"([^\"]*)\"[^>]*>(.*?)</a>", System.Text.RegularExpressions.RegexOptions.Singleline))
                yield return new KeyValuePair<string, string>(System.Net.WebUtility.HtmlDecode(m.Groups[2].Value.Trim()), System.Net.WebUtility.HtmlDecode(m.Groups[1].Value));
        }

        // A tap on a link of a shown web view's page, by the link's text.
        static bool FollowLink(string text)
        {
            foreach (var page in EngineLoop.LiveGameObjects().Where(g => g.activeInHierarchy).Select(g => g.GetComponents<Component>().OfType<UniWebView>().FirstOrDefault()))
                if (page != null && page.IsShowing)
                    foreach (var link in Links(page))
                        if (link.Key == text) { page.StandInNavigate(link.Value); return true; }
            return false;
        }

        // A drag from the active object so named to the place on the screen where the other one is, released over it (a drop
        // there).
        public static bool Drag(string name, string toName)
        {
            var target = Find(name);
            var to = Find(toName);
            if (target == null || to == null) return false;
            StandInPointer.Drag(target, StandInPointer.ScreenPointOf(target), StandInPointer.ScreenPointOf(to), to);
            return true;
        }

        // A drag from the active object so named to a point on the screen (x from the left, y from the bottom), released there
        // (the slingshot's pull).
        public static bool Drag(string name, Vector2 to)
        {
            var target = Find(name);
            if (target == null) return false;
            StandInPointer.Drag(target, StandInPointer.ScreenPointOf(target), to);
            return true;
        }

        // PATH#N names the Nth of the shown objects so named (the pages of a list, each holding the same names).
        static GameObject Find(string path)
        {
            int hash = path.LastIndexOf('#'), nth;
            if (hash <= 0 || !int.TryParse(path.Substring(hash + 1), out nth)) nth = 1; else path = path.Substring(0, hash);
            var names = path.Split('/');
            return EngineLoop.LiveGameObjects().Where(g => g.activeInHierarchy && Named(g.transform, names)).Skip(nth - 1).FirstOrDefault();
        }

        static bool Named(Transform t, string[] names)
        {
            for (int i = names.Length - 1; i >= 0; i--, t = t.parent)
                if (t == null || t.name != names[i]) return false;
            return true;
        }
    }
}
