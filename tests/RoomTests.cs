/*
 * Drives the Room scene from the player's start: each test starts the program on the shipped
 * server data or on a changed copy, then taps, holds or drags named objects and checks the screen
 * text, the active scene, manager singletons and the requests the server recorded. Posted reads
 * back the decoded body of a form post, so a test can check both that a call went out and what
 * fields it carried. Most tests tap the greeting ball first, then move on to the door, room edit
 * or a patrol visit.
 */
using System.IO;
using System.Linq;
using System.Net;
using Pocoran.Player;
using Selririx.Pocoran.Brains;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using UnityEngine.StandIn;
using Xunit;
using Xunit.Abstractions;

namespace Pocoran.Tests
{
    // The Room, its door, room edit and visits to a friend's room, from the start as the player runs them.
    public class RoomTests : PlayerTest
    {
        public RoomTests(ITestOutputHelper output) : base(output) { }

        /// <summary>
        /// Takes the latest recorded request whose text equals "POST " plus the path, so a repeated
        /// post is judged by its newest body. Returns null when no such post was made, so
        /// Assert.NotNull on the result only checks that the call happened.
        /// </summary>
        string Posted(string path)
        {
            var request = Host.Server.Requests.LastOrDefault(r => r.ToString() == "POST " + path);
            // URL-decoding lets the asserts match text such as "light=0" or the JSON of the layout
            // as written, rather than percent-escaped.
            return request == null ? null : WebUtility.UrlDecode(request.Body);
        }

        [Fact]
        public void TheRoomPlacesTheFurnitureCollectsTheGreetingBallAndKeepsTheLight()
        {
            // On the shipped data the Room shows items 104 and 103, the greeting count starts at 0
            // of 10 and the stamp entrance shows its notice.
            string screen = StartInTheRoom();
            Assert.Contains("104 [tap]", screen);
            Assert.Contains("103 [tap]", screen);
            Assert.Contains("greetingCapacityText \"0/10\"", screen);
            Assert.True(RoomBrain.Instance.stampEntrance.NoticeButton.ShowNotice);

            screen = TapAndLook("ballPrefab(Clone)");
            Assert.DoesNotContain("ballPrefab(Clone)", screen);
            // Collecting the ball raises candy from the shipped 100 to 110. The status and the
            // txtValue header must both show it.
            Assert.Equal(110, UserDataManager.Instance.GetStatus().candy);
            Assert.Contains("txtValue \"110\"", screen);

            TapAndLook("btnLight");
            // Tapping the light posts light=0 to the room setting. The trip to the Garden and back
            // then checks that the light stays off after the Room is loaded again.
            Assert.Contains("light=0", Posted("/api/users/@me/rooms/setting"));
            TapAndLook("bottomMenu/btnGarden");
            TapAndLook("bottomMenu/btnRoom");
            Assert.False(RoomBrain.Instance.btnLight.IsLightOn());
        }

        [Fact]
        public void AVisitorAtTheDoorComesInWhenTheInterphoneIsTappedAndTheirProfileVisitsTheirRoom()
        {
            string server = Copy("server");
            // The server data is laid out as a method folder, then the API path with .json, so
            // this file makes the unconfirmed-visits call answer with one visitor, id 2.
            File.WriteAllText(Path.Combine(server, "GET", "api", "users", "@me", "visits", "unconfirmed.json"), "[{\"visitorId\":2}]");
            StartInTheRoom(server);
            TapAndLook("ballPrefab(Clone)");
            TapAndLook("iconCollider");
            // A further Look gives the visitor more frames to come in before the confirm post and
            // the visitor's name are checked.
            string screen = Look();
            Assert.NotNull(Posted("/api/users/@me/visitors/2/confirm"));
            Assert.Contains("visi 2", screen);
            Assert.Contains("txtNormal \"ともだち\"", screen);

            // the visitor's profile visits their room (the home room, as the profile names none)
            Assert.Contains("txtName \"ともだち\"", TapAndLook("TouchTarget"));
            TapAndLook("btnVisit");
            Assert.Equal("OtherRoom", Host.ActiveScene);
            // Room 1 of user 2 is requested: the home room, used when the profile names no room.
            Assert.Contains(Host.Server.Requests, r => r.ToString() == "GET /api/users/2/rooms/1/items");
        }

        [Fact]
        public void TheDoorLeadsToTheGardenAndFromAFriendsRoomToTheFriendsGarden()
        {
            StartInTheRoom();
            TapAndLook("ballPrefab(Clone)");
            // Tapping furniture 103 in the Room works as the door out to the Garden.
            TapAndLook("103/interior_103(Clone)");
            Assert.Equal("Garden", Host.ActiveScene);

            TapAndLook("bottomMenu/btnRoom");
            TapAndLook("btnPatrol");
            Look(); // the host comes to the door and the donation popup opens
            // coverView closes the donation popup so the door behind it can be tapped.
            TapAndLook("coverView");
            TapAndLook("103/interior_103(Clone)");
            Assert.Equal("OtherGarden", Host.ActiveScene);
            // The host id is held as a boxed long, so the expected value must be 2L; a boxed int 2
            // would not equal it.
            Assert.Equal(2L, SceneManager.Instance.currentScene.info["hostUserId"]);
        }

        [Fact]
        public void TheWateringButtonWatersAFriendsGardenReachedByTheDoor()
        {
            StartInTheRoom();
            TapAndLook("ballPrefab(Clone)");
            TapAndLook("btnPatrol");
            Look(); // the host comes to the door and the donation popup opens
            TapAndLook("coverView");
            TapAndLook("103/interior_103(Clone)");
            string screen = TapAndLook("wateringButton");
            Assert.NotNull(Posted("/api/users/@me/friends/2/water"));
            Assert.Contains("wateringCapacityText \"1/10\"", screen);
        }

        [Fact]
        public void RoomEditPlacesMovesRotatesAndStoresItemsThenSavesTheLayout()
        {
            StartInTheRoom();
            TapAndLook("ballPrefab(Clone)");
            // Holding an item for 120 frames opens RoomEdit, whose item list offers つくえ.
            string screen = HoldAndLook("104");
            Assert.Equal("RoomEdit", Host.ActiveScene);
            Assert.Contains("つくえ [tap]", screen);

            // One rotate tap, then a drag of 104 onto 103's spot, give the rotation and position
            // checked in the saved layout below.
            TapAndLook("rotateButton");
            DragAndLook("104", "103");
            // Tapping つくえ places a new item 105. The bag button takes it back off, and a second
            // tap places it again, so the saved layout holds the 1005 entry.
            Assert.Contains("105 [tap]", TapAndLook("つくえ"));
            Assert.DoesNotContain("105 [tap]", TapAndLook("bagButton"));
            TapAndLook("つくえ");
            screen = TapAndLook("saveButton");

            string layout = Posted("/api/users/@me/rooms/all/items");
            output.WriteLine(layout);
            // This is the exact entry for item 104 after the rotate and the drag: x 2, y 4, z 0
            // and rotation 180.
            Assert.Contains("{\"ownedIdentifiedItemId\":1004,\"itemId\":104,\"territoryId\":1,\"x\":2,\"y\":4,\"z\":0,\"rotation\":180}", layout);
            Assert.Contains("\"ownedIdentifiedItemId\":1005", layout);
            Assert.Equal("Room", Host.ActiveScene);
            Assert.Contains("105 [tap]", screen);
        }

        [Fact]
        public void RoomEditResetsGoesBackWithTheConfirmAndExchangesAtSendGift()
        {
            StartInTheRoom();
            TapAndLook("ballPrefab(Clone)");
            HoldAndLook("104");
            // After 104 is stored in the bag it no longer shows. Reset asks for a confirm, and OK
            // puts 104 back.
            Assert.DoesNotContain("104 [tap]", TapAndLook("bagButton"));
            Assert.Contains("最初の状態に戻します。", TapAndLook("resetButton"));
            Assert.Contains("104 [tap]", TapAndLook("OK"));

            // Back with unsaved changes asks whether to discard them. OK returns to the Room.
            Assert.Contains("変更を破棄して直前の画面に戻ります。", TapAndLook("header/btnBack"));
            TapAndLook("OK");
            Assert.Equal("Room", Host.ActiveScene);

            HoldAndLook("104");
            // Exchange from room edit warns that the room changes are dropped, then opens
            // SendGift.
            Assert.Contains("部屋の変更は破棄されます。", TapAndLook("exchangeButton"));
            TapAndLook("OK");
            Assert.Equal("SendGift", Host.ActiveScene);
        }

        [Fact]
        public void ASaveThatTheServerRefusesLeavesTheLayoutOnTheDeviceAsItWas()
        {
            string server = Copy("server");
            // The .status file gives the save's answer the code 500, so every try to send the
            // layout fails.
            File.WriteAllText(Path.Combine(server, "POST", "api", "users", "@me", "rooms", "all", "items.json.status"), "500");
            StartInTheRoom(server);
            TapAndLook("ballPrefab(Clone)");
            HoldAndLook("104");
            TapAndLook("つくえ");
            // the Room loads while the save is sent; the tries fail and the program asks whether to send it again
            Assert.True(Host.Tap("saveButton"));
            // Polls one frame at a time, at most 60, until the error prompt shows, rather than
            // running Look's 300 frames, so the prompt is caught while it is up.
            for (int i = 0; i < 60 && !Host.Look().Contains("通信エラーが発生しました"); i++) EngineLoop.RunFrames(1);
            output.WriteLine(Host.Look());
            Assert.Contains("message \"通信エラーが発生しました", Host.Look());
            // Cancelling the resend leaves the Room as loaded. Item 105 is neither shown nor in
            // the user's room data.
            string screen = TapAndLook("CANCEL");
            Assert.Equal("Room", Host.ActiveScene);
            Assert.DoesNotContain("105 [tap]", screen);
            Assert.DoesNotContain(UserDataManager.Instance.GetRoom(), r => r.itemId == 105);
        }

        [Fact]
        public void APatrolVisitShowsTheHostGreetsDonatesAndLeavesBackToTheRoom()
        {
            StartInTheRoom();
            TapAndLook("ballPrefab(Clone)");
            TapAndLook("btnPatrol");
            // The extra frames from Look let the host reach the door of the friend's room.
            string screen = Look();
            Assert.Equal("OtherRoom", Host.ActiveScene);
            Assert.Contains("nameplate \"ともだち の部屋\"", screen);
            Assert.Contains("otherRoomHostPlayerPrefab(Clone)", screen);
            Assert.Contains("103 [tap]", screen);

            // Dragging the donate button onto the drop area donates item 301 to friend 2.
            DragAndLook("donatePopup(Clone)/donatePopupButton/donateButton", "donatePopup(Clone)/dropArea");
            Assert.Contains("itemId=301", Posted("/api/users/@me/friends/2/donate"));
            // The balloon tap posts the room greeting and brings the count to 1 of 10. The next
            // taps on the greeting button and on the gained-capacity prefab's donate button only
            // raise the GREETED and DONATED alerts.
            screen = TapAndLook("balloonPrefab(Clone)");
            Assert.NotNull(Posted("/api/users/@me/friends/2/greet/room"));
            Assert.Contains("greetingCapacityText \"1/10\"", screen);
            Assert.True(Host.Tap("greetingButton"));
            Assert.Equal(AlertManager.AlertMessage.GREETED, AlertManager.Instance.Message);
            Assert.True(Host.Tap("gainCapacityPrefab(Clone)/donateButton"));
            Assert.Equal(AlertManager.AlertMessage.DONATED, AlertManager.Instance.Message);

            TapAndLook("bottomMenu/btnRoom");
            Assert.Equal("Room", Host.ActiveScene);
        }

        [Fact]
        public void WateringInAFriendsRoomWatersInTheFriendsGarden()
        {
            StartInTheRoom();
            TapAndLook("ballPrefab(Clone)");
            TapAndLook("btnPatrol");
            Look(); // the host comes to the door and the donation popup opens
            TapAndLook("coverView");
            // Watering from the friend's room moves to OtherGarden with watering set to the string
            // "true" in the scene info, and the water post is made there.
            TapAndLook("wateringButton");
            string screen = Look();
            Assert.Equal("OtherGarden", Host.ActiveScene);
            Assert.Equal("true", SceneManager.Instance.currentScene.info["watering"]);
            Assert.NotNull(Posted("/api/users/@me/friends/2/water"));
            Assert.Contains("wateringCapacityText \"1/10\"", screen);
        }
    }
}
