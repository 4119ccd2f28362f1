using System;
using System.IO;
using Pocoran.Player;
using UnityEngine.StandIn;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pocoran.Tests
{
    // A run of the program from its start, as the player does it: the shipped server data and storage (or copies to change),
    // then taps and long presses on what is shown.
    public abstract class PlayerTest : IDisposable
    {
        /// <summary>
        /// The shipped server data and storage, which sit beside the test binaries and are only
        /// ever read; Copy makes the writable versions.
        /// </summary>
        protected static readonly string data = Path.Combine(AppContext.BaseDirectory, "data");
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own folder and copies never
        /// clash. Dispose deletes it.
        /// </summary>
        readonly string work = Path.Combine(Path.GetTempPath(), "pocoran-test-" + Guid.NewGuid().ToString("N"));
        protected readonly ITestOutputHelper output;

        protected PlayerTest(ITestOutputHelper output)
        {
            this.output = output;
        }

        public void Dispose()
        {
            // The host runs on the copied storage, so it is stopped before that folder is deleted.
            Host.Stop();
            if (Directory.Exists(work)) Directory.Delete(work, true);
        }

        // A copy of a shipped folder (the server's data or the signed-up user's storage), to change or write into.
        protected string Copy(string name)
        {
            string to = Path.Combine(work, name);
            foreach (var file in Directory.GetFiles(Path.Combine(data, name), "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(to, Path.GetRelativePath(Path.Combine(data, name), file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            return to;
        }

        // The returning user's start on the given server data (the shipped one when null): through the Title to the Room.
        protected string StartInTheRoom(string server = null)
        {
            // Storage is always a fresh copy, so what one run saves never reaches the shipped data
            // or the next test.
            Host.Start(server ?? Path.Combine(data, "server"), Copy("storage"));
            // Frames for the Title to come up before btnStart is tapped.
            EngineLoop.RunFrames(150);
            return TapAndLook("btnStart");
        }

        protected string TapAndLook(string name)
        {
            Assert.True(Host.Tap(name), name + " is not shown");
            return Look();
        }

        protected string HoldAndLook(string name)
        {
            Assert.True(Host.Hold(name, 120), name + " is not shown");
            return Look();
        }

        protected string DragAndLook(string name, string to)
        {
            Assert.True(Host.Drag(name, to), name + " or " + to + " is not shown");
            return Look();
        }

        protected string Look()
        {
            // 300 frames after each action let requests, popups and scene loads settle before the
            // screen is read.
            EngineLoop.RunFrames(300);
            string screen = Host.Look();
            // Logs every request since the start, not only those from the last action.
            foreach (var r in Host.Server.Requests) output.WriteLine(r.ToString());
            output.WriteLine(screen);
            return screen;
        }
    }
}
