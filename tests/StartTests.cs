/*
 * Drives the player through start-up against a file-backed server directory and checks which scene
 * it ends up in and what the screen shows. Most tests copy the fixtures, then plant a response
 * body or a ".status" file holding "500" so that one request fails or returns empty data.
 */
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
            // The null second argument, where the error test passes a copied storage directory, is
            // what separates this first boot from the returning-user tests.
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
            // Besides reaching the room, the player must have asked the server for the user's
            // outfits.
            Assert.Contains(Host.Server.Requests, r => r.ToString() == "GET /api/users/@me/outfits");
        }

        [Fact]
        public void PatrolWithNobodyToVisitSaysSoAndStaysInTheRoom()
        {
            string server = Copy("server");
            // An account id of 0 in the random-visit response is the case where there is nobody to
            // visit, so patrol must show its message and stay in the room.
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
            // This run gets 600 frames, against 150 for the plain boot, so the failing user
            // request can surface its popup before the screen is read.
            EngineLoop.RunFrames(600);
            string screen = Host.Look();
            output.WriteLine(screen);
            Assert.Equal("Title", Host.ActiveScene);
            Assert.Contains("message \"通信エラーが発生しました", screen);
            Assert.Contains("OK [tap]", screen);
        }

        [Fact]
        public void AFieldThatCannotBeReadAtTheStartKeepsTheTitle()
        {
            string server = Copy("server");
            File.WriteAllText(Path.Combine(server, "POST", "api", "v2", "users", "@me", "field", "1.json.status"), "500");
            StartInTheRoom(server);
            // When the field read fails, cancelling must lead back to a title whose start button
            // can still be tapped.
            string screen = TapAndLook("CANCEL");
            Assert.Equal("Title", Host.ActiveScene);
            Assert.Contains("btnStart [tap]", screen);
        }

        [Fact]
        public void AnAvatarThatCouldNotBeLoadedIsMadeWhenTheStartIsTappedAgain()
        {
            string server = Copy("server");
            string status = Path.Combine(server, "GET", "bundles", "android", "1", "manekin_parts.status");
            File.WriteAllText(status, "500");
            StartInTheRoom(server);
            Assert.Equal("Title", Host.ActiveScene);
            // With the failing status removed, the next tap on start must load the avatar and
            // reach the room.
            File.Delete(status);
            TapAndLook("btnStart");
            Assert.Equal("Room", Host.ActiveScene);
            Assert.True(ManekinManager.Instance.IsPlayerInit());
        }
    }
}
