using System;
using System.IO;
using System.Linq;
using Pocoran.Player;
using Selririx.Pocoran.Manager;
using UnityEngine.StandIn;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pocoran.Tests
{
    public class StartTests : IDisposable
    {
        static readonly string data = Path.Combine(AppContext.BaseDirectory, "data");
        readonly string work = Path.Combine(Path.GetTempPath(), "pocoran-test-" + Guid.NewGuid().ToString("N"));
        readonly ITestOutputHelper output;

        public StartTests(ITestOutputHelper output)
        {
            this.output = output;
        }

        public void Dispose()
        {
            Host.Stop();
            if (Directory.Exists(work)) Directory.Delete(work, true);
        }

        // A copy of a shipped folder (the server's data or the signed-up user's storage), to change or write into.
        string Copy(string name)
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

        string TapAndLook(string name)
        {
            Assert.True(Host.Tap(name), name + " is not shown");
            EngineLoop.RunFrames(300);
            string screen = Host.Look();
            foreach (var r in Host.Server.Requests) output.WriteLine(r.ToString());
            output.WriteLine(screen);
            return screen;
        }

        [Fact]
        public void FirstBootGoesFromTheTitleToTheAvatarCreation()
        {
            Host.Start(Path.Combine(data, "server"), null);
            EngineLoop.RunFrames(150);
            Assert.Equal("Title", Host.ActiveScene);
            Assert.Contains("applicationVerText \"Ver ", Host.Look());
            TapAndLook("btnStart");
            Assert.Equal("AvatarSelectSimple", Host.ActiveScene);
        }

        [Fact]
        public void ReturningUserGoesThroughPreloadToTheRoomWithTheirAvatar()
        {
            Host.Start(Path.Combine(data, "server"), Copy("storage"));
            EngineLoop.RunFrames(150);
            string screen = TapAndLook("btnStart");
            Assert.Equal("Room", Host.ActiveScene);
            Assert.Contains("txtLevel \"Lv.1\"", screen);
            Assert.DoesNotContain("message", screen);
            Assert.True(ManekinManager.Instance.IsPlayerInit());
            Assert.Contains(Host.Server.Requests, r => r.ToString() == "GET /api/users/@me/outfits");
        }

        [Fact]
        public void PresentsFromTheServerShowInThePresentBox()
        {
            Host.Start(Path.Combine(data, "server"), Copy("storage"));
            EngineLoop.RunFrames(150);
            TapAndLook("btnStart");
            string screen = TapAndLook("btnPresent");
            Assert.Contains("txtName \"キャンディ\"", screen);
            Assert.Contains("txtCount \"100個\"", screen);
        }

        [Fact]
        public void PatrolWithNobodyToVisitSaysSoAndStaysInTheRoom()
        {
            string server = Copy("server");
            File.WriteAllText(Path.Combine(server, "GET", "api", "users", "@me", "friends", "visit", "random.json"), "{\"userAccountId\":0}");
            Host.Start(server, Copy("storage"));
            EngineLoop.RunFrames(150);
            TapAndLook("btnStart");
            string screen = TapAndLook("btnPatrol");
            Assert.Equal("Room", Host.ActiveScene);
            Assert.Contains("友だちがまだいらっしゃいません", screen);
        }

        [Fact]
        public void UserDataErrorShowsTheAlertPopupOnTheTitle()
        {
            string server = Copy("server");
            File.WriteAllText(Path.Combine(server, "GET", "api", "users", "@me.json.status"), "500");
            Host.Start(server, Copy("storage"));
            EngineLoop.RunFrames(600);
            string screen = Host.Look();
            output.WriteLine(screen);
            Assert.Equal("Title", Host.ActiveScene);
            Assert.Contains("message \"通信エラーが発生しました", screen);
            Assert.Contains("OK [tap]", screen);
        }
    }
}
