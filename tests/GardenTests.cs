/*
 * Drives the Garden scene and its edit, flower bed, natural object, island and friend's garden
 * screens by tapping, holding and dragging named objects. After each step it checks the active
 * scene, the rendered screen text and the requests the server recorded. Each test starts in the
 * Room, sometimes from a copied server folder with a failing answer written into it, and opens the
 * Garden through the bottom menu. Three helpers read state straight from the loaded objects: the
 * placed items' layout, the one flower bed's status and whether a request line was sent.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Pocoran.Player;
using Selririx.Pocoran.Managers;
using UnityEngine.StandIn;
using Xunit;
using Xunit.Abstractions;

namespace Pocoran.Tests
{
    public class GardenTests : PlayerTest
    {
        /// <summary>
        /// Path of the tappable collider of the flower bed placed by item 400003, the item that
        /// Layout reports at 8,2.
        /// </summary>
        const string Bed = "400003/garden_400003(Clone)/kadanCollider";

        public GardenTests(ITestOutputHelper output) : base(output) { }

        /// <summary>
        /// Passing a server folder lets a test start from a copied and altered answer set; null
        /// keeps the default. Returns the screen text right after the garden button is tapped.
        /// </summary>
        string InTheGarden(string server = null)
        {
            StartInTheRoom(server);
            return TapAndLook("bottomMenu/btnGarden");
        }

        static bool Sent(string request) { return Host.Server.Requests.Any(r => r.ToString() == request); }

        /// <summary>
        /// Single() throws unless exactly one Kadan is loaded, so this helper only suits gardens
        /// with one bed.
        /// </summary>
        static string BedStatus() { return UnityEngine.Object.FindObjectsOfType<Kadan>().Single().status; }

        static string Layout()
        {
            // The entries are sorted so the string does not depend on the order FindObjectsOfType
            // returns. For example, items 400001 at (2,2), 400003 at (8,2) and 400005 at (2,8)
            // give "400001@2,2 400003@8,2 400005@2,8".
            return string.Join(" ", UnityEngine.Object.FindObjectsOfType<Selririx.Pocoran.Controllers.GridItemController>()
                .Select(c => c.name + "@" + c.gridItem.x + "," + c.gridItem.y).OrderBy(s => s));
        }

        [Fact]
        public void TheGardenShowsTheUsersIslandItemsNatureAndVisitorsAndTheHouseLeadsToTheRoom()
        {
            string screen = InTheGarden();
            Assert.Equal("Garden", Host.ActiveScene);
            Assert.Equal("400001@2,2 400003@8,2 400005@2,8", Layout());
            Assert.Contains("natural_1400002 [tap]", screen);
            Assert.Contains("visi 2", Look());
            // Counts screen lines whose trimmed text is exactly "collider2d [tap]". There are four
            // with one island; the island test expects eight after a second island is added.
            Assert.Equal(4, screen.Split('\n').Count(l => l.Trim() == "collider2d [tap]"));
            Assert.Equal("nothing", BedStatus());
            // Tapping the house item (400001) leaves the Garden for the Room.
            TapAndLook("400001/garden_400001(Clone)");
            Assert.Equal("Room", Host.ActiveScene);
        }

        [Fact]
        public void GardenEditMovesPlacesAndSavesOrGoesBackWithoutSaving()
        {
            InTheGarden();
            HoldAndLook("400005");
            Assert.Equal("GardenEdit", Host.ActiveScene);
            // The drag is thrown away by the back button below, so the layout must equal the
            // starting one.
            DragAndLook("400005", "islandBase(Clone)");
            TapAndLook("header/btnBack");
            Assert.Equal("Garden", Host.ActiveScene);
            Assert.Equal("400001@2,2 400003@8,2 400005@2,8", Layout());

            HoldAndLook("400005");
            DragAndLook("400005", "islandBase(Clone)");
            // Placing commits the dragged position locally, so the layout differs before any save.
            TapAndLook("placeButton");
            string placed = Layout();
            Assert.NotEqual("400001@2,2 400003@8,2 400005@2,8", placed);
            TapAndLook("saveButton");
            Assert.Equal("Garden", Host.ActiveScene);
            Assert.Equal(placed, Layout());
            // Saving posts the whole island 1 item list.
            Assert.True(Sent("POST /api/users/@me/islands/1/items"));
        }

        [Fact]
        public void GardenEditRemovesOneOrAllAndResets()
        {
            InTheGarden();
            HoldAndLook("400005");
            // The bag button takes only the held item (400005) off the layout; reset brings it
            // back.
            TapAndLook("bagButton");
            Assert.Equal("400001@2,2 400003@8,2", Layout());
            TapAndLook("resetButton");
            Assert.Equal("400001@2,2 400003@8,2 400005@2,8", Layout());
            // Remove clears everything but 400001, as the layout after the save shows.
            TapAndLook("removeButton");
            TapAndLook("saveButton");
            Assert.Equal("Garden", Host.ActiveScene);
            Assert.Equal("400001@2,2", Layout());
        }

        [Fact]
        public void AFlowerBedIsSeededWateredPromotedAndHarvested()
        {
            InTheGarden();
            TapAndLook(Bed);
            TapAndLook("kadanPopup(Clone)/seedButton1");
            Assert.True(Sent("POST /api/v2/users/@me/flowerbeds/seeding"));
            Assert.Equal("seed", BedStatus());

            // The bed is tapped twice here before the watering popup's button can be tapped.
            TapAndLook(Bed);
            TapAndLook(Bed);
            TapAndLook("kadanWateringPopup(Clone)/btnWatering");
            Assert.True(Sent("POST /api/v2/users/@me/flowerbeds/watering"));
            Assert.Equal("sapling", BedStatus());

            // a growing bed needs no water: a tap shows its time to bloom
            TapAndLook(Bed);
            // Host.Tap returns false when no such tappable object is on screen.
            Assert.False(Host.Tap("kadanWateringPopup(Clone)/btnWatering"));
            // Opening promote first asks the server for the bloom-now offer (GET), and only the
            // confirm below posts it.
            string screen = TapAndLook("btnPromote");
            Assert.True(Sent("GET /api/users/@me/flowerbeds/2003/promote-bloom"));
            // Look writes the popup's line break as a literal backslash-n, hence the escaped "\\n"
            // in the expected text.
            Assert.Contains("subText \"10ダイヤを消費して、\\n今すぐ完成させますか？\"", screen);
            TapAndLook("Button0");
            Assert.True(Sent("POST /api/users/@me/flowerbeds/2003/promote-bloom"));
            Assert.Equal("bloom", BedStatus());

            // Tapping the bloomed flower harvests it, which empties the bed again.
            TapAndLook("prefabBloomFlowerTexture(Clone)");
            Assert.True(Sent("POST /api/v2/users/@me/flowerbeds/harvest"));
            Assert.Equal("nothing", BedStatus());
        }

        [Fact]
        public void AFailedWateringIsAnsweredWithTheAlertAndTheBedStaysAsItWas()
        {
            string server = Copy("server");
            // The answer folder mirrors method and path. Writing "500" into the .status file
            // beside the watering answer makes the test expect that request to fail.
            File.WriteAllText(Path.Combine(server, "POST", "api", "v2", "users", "@me", "flowerbeds", "watering.json.status"), "500");
            InTheGarden(server);
            TapAndLook(Bed);
            TapAndLook("kadanPopup(Clone)/seedButton1");
            TapAndLook(Bed);
            TapAndLook(Bed);
            string screen = TapAndLook("kadanWateringPopup(Clone)/btnWatering");
            Assert.Contains("message \"通信エラーが発生しました", screen);
            // The bed keeps the status it had before the failed watering.
            Assert.Equal("seed", BedStatus());
        }

        [Fact]
        public void ANaturalObjectIsRemovedAndAnIslandIsCreatedThroughAConnector()
        {
            InTheGarden();
            TapAndLook("natural_1400002");
            // Dragging the tool button onto the natural object removes it. The request names the
            // object (3001) and a query of 500003=1.
            string screen = DragAndLook("buttonPrefab(Clone)", "natural_1400002");
            Assert.True(Sent("POST /api/users/@me/natural-objects/3001/remove?500003=1"));
            Assert.DoesNotContain("natural_1400002 [tap]", screen);

            screen = TapAndLook("IslandConnectorUpRight/collider2d");
            Assert.Contains("txtMessage \"キャンディを100個消費して、\\n島を拡張しますか？\"", screen);
            // Confirming creates the island and then loads the new island 2's natural objects.
            // That doubles the tappable collider2d lines from four to eight and brings back a
            // natural_1400002.
            screen = TapAndLook("Button0");
            Assert.True(Sent("POST /api/users/@me/islands"));
            Assert.True(Sent("GET /api/users/@me/islands/2/natural-objects"));
            Assert.Equal(8, screen.Split('\n').Count(l => l.Trim() == "collider2d [tap]"));
            Assert.Contains("natural_1400002 [tap]", screen);
        }

        [Fact]
        public void AFriendsGardenComesUpWithTheirBedsAndIsWatered()
        {
            InTheGarden();
            TapAndLook("Garden/btnPatrol");
            Assert.Equal("OtherRoom", Host.ActiveScene);
            // the friend's room's watering button leads to the friend's garden so
            SceneManager.Instance.Load(SceneManager.SceneName.OtherGarden,
                new Dictionary<string, object> { { "watering", "true" }, { "hostUserId", 2L } }, SceneManager.SceneAnimation.None);
            string screen = Look();
            Assert.Equal("OtherGarden", Host.ActiveScene);
            // The friend's garden shows only the items from its own answer, here two of them.
            Assert.Equal("400001@2,2 400003@8,2", Layout());
            Assert.Equal("sapling", BedStatus());
            Assert.True(Sent("POST /api/users/@me/friends/2/water"));
            // The friend's watering capacity text reads "1/10" after the one watering.
            Assert.Contains("wateringCapacityText \"1/10\"", screen);
        }
    }
}
