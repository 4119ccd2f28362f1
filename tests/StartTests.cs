using System.IO;
using Pocoran.Player;
using Selririx.Pocoran.Manager;
using UnityEngine.StandIn;
using Xunit;
using Xunit.Abstractions;

namespace Pocoran.Tests
{
    public class StartTests : PlayerTest
    {
        public StartTests(ITestOutputHelper output) : base(output) { }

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
            string screen = StartInTheRoom();
            Assert.Equal("Room", Host.ActiveScene);
            Assert.Contains("txtLevel \"Lv.1\"", screen);
            Assert.DoesNotContain("message", screen);
            Assert.True(ManekinManager.Instance.IsPlayerInit());
            Assert.Contains(Host.Server.Requests, r => r.ToString() == "GET /api/users/@me/outfits");
        }

        [Fact]
        public void PatrolWithNobodyToVisitSaysSoAndStaysInTheRoom()
        {
            string server = Copy("server");
            File.WriteAllText(Path.Combine(server, "GET", "api", "users", "@me", "friends", "visit", "random.json"), "{\"userAccountId\":0}");
            StartInTheRoom(server);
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
