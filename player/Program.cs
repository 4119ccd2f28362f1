// The start of the game: the host's part (see Host), then typed lines as the device's screen and touch.
//   dotnet run --project player [-- --server DIR] [--storage DIR]
//   look        the active scene and the active objects with their texts (a web view: its page and the page's links)
//   tap NAME    clicks the active object so named (NAME may be a path of names: Popup(Clone)/btn), or a shown page's link
//               (NAME#N: the Nth shown object so named, where pages of a list hold the same names)
//   tap X Y     a tap on the screen at that point where no object is (the ground of a field)
//   hold NAME   a long press on the active object so named
//   slide NAME V  drags the shown slider so named to the value V
//   type NAME TEXT  types the text into the shown input field so named (TEXT may be empty)
//   drag NAME TO  a drag from the active object so named to where the object TO is (drag NAME X Y: to that point)
//   frames N    runs N frames
//   wait S      real time passing: frames at the device's pace for S seconds (the figure's walk on the field)
//   quit        ends
using System;
using System.IO;
using UnityEngine.StandIn;

namespace Pocoran.Player
{
    public static class Program
    {
        const int FramesAfterInput = 150;
        const int HoldFrames = 120;

        public static int Main(string[] args)
        {
            string here = AppContext.BaseDirectory;
            string server = Path.Combine(here, "data", "server");
            string storage = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--server") server = Path.GetFullPath(args[i + 1]);
                else if (args[i] == "--storage") storage = Path.GetFullPath(args[i + 1]);
                else { Console.Error.WriteLine("unknown option " + args[i]); return 2; }
            }
            Host.Start(server, storage);
            EngineLoop.RunFrames(FramesAfterInput);
            Console.WriteLine("scene: " + Host.ActiveScene);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                switch (words[0])
                {
                    case "look":
                        Console.Write(Host.Look());
                        break;
                    case "tap":
                        float x, y;
                        string[] at = words.Length < 2 ? new string[0] : words[1].Split(' ');
                        if (at.Length == 2 && float.TryParse(at[0], out x) && float.TryParse(at[1], out y))
                        { Host.TapAt(new UnityEngine.Vector2(x, y)); EngineLoop.RunFrames(FramesAfterInput); Console.WriteLine("scene: " + Host.ActiveScene); }
                        else if (words.Length < 2 || !Host.Tap(words[1])) Console.WriteLine("nothing named " + (words.Length < 2 ? "" : words[1]) + " is shown");
                        else { EngineLoop.RunFrames(FramesAfterInput); Console.WriteLine("scene: " + Host.ActiveScene); }
                        break;
                    case "hold":
                        if (words.Length < 2 || !Host.Hold(words[1], HoldFrames)) Console.WriteLine("nothing named " + (words.Length < 2 ? "" : words[1]) + " is shown");
                        else { EngineLoop.RunFrames(FramesAfterInput); Console.WriteLine("scene: " + Host.ActiveScene); }
                        break;
                    case "slide":
                        string[] sv = words.Length < 2 ? new string[0] : words[1].Split(' ');
                        float v;
                        if (sv.Length != 2 || !float.TryParse(sv[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v)) Console.WriteLine("slide NAME VALUE");
                        else if (!Host.Slide(sv[0], v)) Console.WriteLine("nothing named " + sv[0] + " is shown");
                        else { EngineLoop.RunFrames(FramesAfterInput); Console.WriteLine("scene: " + Host.ActiveScene); }
                        break;
                    case "type":
                        string[] tv = words.Length < 2 ? new string[0] : words[1].Split(new[] { ' ' }, 2);
                        if (tv.Length == 0 || !Host.Type(tv[0], tv.Length > 1 ? tv[1] : "")) Console.WriteLine("nothing named " + (tv.Length == 0 ? "" : tv[0]) + " is shown");
                        else { EngineLoop.RunFrames(FramesAfterInput); Console.WriteLine("scene: " + Host.ActiveScene); }
                        break;
                    case "drag":
                        var names = words.Length < 2 ? new string[0] : words[1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        bool dragged = names.Length == 3 && float.TryParse(names[1], out x) && float.TryParse(names[2], out y)
                            ? Host.Drag(names[0], new UnityEngine.Vector2(x, y)) : names.Length == 2 && Host.Drag(names[0], names[1]);
                        if (!dragged) Console.WriteLine("drag NAME TO | drag NAME X Y: NAME and TO must be shown");
                        else { EngineLoop.RunFrames(FramesAfterInput); Console.WriteLine("scene: " + Host.ActiveScene); }
                        break;
                    case "frames":
                        int n;
                        if (words.Length < 2 || !int.TryParse(words[1], out n)) Console.WriteLine("frames N");
                        else { EngineLoop.RunFrames(n); Console.WriteLine("scene: " + Host.ActiveScene); }
                        break;
                    case "wait":
                        double s;
                        if (words.Length < 2 || !double.TryParse(words[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out s)) Console.WriteLine("wait SECONDS");
                        else { Host.Wait(s); Console.WriteLine("scene: " + Host.ActiveScene); }
                        break;
                    case "quit":
                        Host.Stop();
                        return 0;
                    default:
                        Console.WriteLine("look | tap NAME | tap X Y | hold NAME | drag NAME TO | drag NAME X Y | slide NAME V | type NAME TEXT | frames N | wait S | quit");
                        break;
                }
                if (UnityEngine.Application.QuitRequested) break;
            }
            Host.Stop();
            return 0;
        }
    }
}
