/*
 * Walks the item screens and checks what they show and send. It covers consumable counts, outfit
 * change, save and discard, item exchange by series and its refusals, and item evolution in
 * GardenEdit and RoomEdit. Most tests reach ItemTop from the Room through ToItemTop. They then
 * judge each step by screen text, the active scene, the recorded request lines and bodies, or the
 * user and owned item managers' data. Failure cases copy the server folder and write a status or a
 * different answer into it before the player starts.
 */
using System.IO;
using Pocoran.Player;
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Xunit;
using Xunit.Abstractions;

namespace Pocoran.Tests
{
    // The item screens, reached from the Room through the bottom menu's btnItem and ItemTop's buttons.
    public class ItemTests : PlayerTest
    {
        public ItemTests(ITestOutputHelper output) : base(output) { }

        /// <summary>
        /// Asserts ItemTop is really active before returning, so later failures do not come from a
        /// wrong starting scene.
        /// </summary>
        string ToItemTop(string server = null)
        {
            StartInTheRoom(server);
            string screen = TapAndLook("bottomMenu/btnItem");
            Assert.Equal("ItemTop", Host.ActiveScene);
            return screen;
        }

        [Fact]
        public void AConsumableShowsItsCountFromTheUserData()
        {
            ToItemTop();
            string screen = TapAndLook("BtnFood");
            Assert.Contains("りんご [tap]", screen);
            // The food tab lists consumables only; the athletics entry appears once that tab is
            // chosen below.
            Assert.DoesNotContain("すべりだい", screen);
            screen = TapAndLook("りんご");
            // The count shown is the one held in the user's data for this item, here 3.
            Assert.Contains("txtCount \"所持数：3\"", screen);
            TapAndLook("moveablePrefab(Clone)/Button1");
            screen = TapAndLook("athletics");
            Assert.Contains("すべりだい [tap]", screen);
        }

        [Fact]
        public void AnOutfitChangeIsSavedAndTheRoomWearsIt()
        {
            ToItemTop();
            TapAndLook("BtnFashion");
            string screen = TapAndLook("ワンピース");
            Assert.Contains("txtSelected \"ワンピース\"", screen);
            TapAndLook("btnSave");
            // The outfit post is matched by its request line and by a body holding item id 1002,
            // the one-piece chosen above.
            Assert.Contains(Host.Server.Requests, r => r.ToString() == "POST /api/users/@me/outfits/1" && r.Body.Contains("1002"));
            TapAndLook("header/btnBack");
            Assert.Equal("ItemTop", Host.ActiveScene);
            TapAndLook("ItemTop/menu/btnRoom");
            Assert.Equal("Room", Host.ActiveScene);
            // After going back to the Room, the user data's first outfit must hold item 1002, so
            // the saved change also reached the local data.
            Assert.Contains(ApplicationMonoBehaviour<UserDataManager>.Instance.GetOutfit()[0].items, i => i.itemId == 1002);
        }

        [Fact]
        public void LeavingAnUnsavedOutfitAsksFirst()
        {
            ToItemTop();
            TapAndLook("BtnFashion");
            TapAndLook("ワンピース");
            string screen = TapAndLook("header/btnBack");
            Assert.Contains("アバターの変更は破棄されます。", screen);
            // Cancel keeps the unsaved change and stays in AvatarItem; the OK_ORANGE button below
            // confirms the discard and goes back.
            TapAndLook("CANCEL");
            Assert.Equal("AvatarItem", Host.ActiveScene);
            TapAndLook("header/btnBack");
            TapAndLook("OK_ORANGE");
            Assert.Equal("ItemTop", Host.ActiveScene);
        }

        [Fact]
        public void AnOutfitThatFailsToSaveSaysSoAndStays()
        {
            string server = Copy("server");
            // A 500 status on outfit 1's save answer makes the save fail, and the scene must stay
            // AvatarItem.
            File.WriteAllText(Path.Combine(server, "POST", "api", "users", "@me", "outfits", "1.json.status"), "500");
            ToItemTop(server);
            TapAndLook("BtnFashion");
            TapAndLook("ワンピース");
            string screen = TapAndLook("btnSave");
            Assert.Contains("通信に失敗しました", screen);
            Assert.Equal("AvatarItem", Host.ActiveScene);
        }

        [Fact]
        public void AnExchangeFromItsSeriesPutsTheNewItemInTheBag()
        {
            StartInTheRoom();
            TapAndLook("bottomMenu/btnShop");
            // The exchange is entered from the shop, through the series list to one series'
            // detail.
            TapAndLook("ShopTop/ItemExchange");
            Assert.Equal("ItemExchangeSeries", Host.ActiveScene);
            string screen = TapAndLook("btnPrefab(Clone)");
            Assert.Equal("ItemExchangeDetail", Host.ActiveScene);
            Assert.Contains("しましまくつ [tap]", screen);
            screen = TapAndLook("しましまぼうし");
            Assert.Contains("availableItemName \"しましまぼうし\"", screen);
            TapAndLook("ItemExchangeConfirmPopup(Clone)/Button0");
            // Confirming posts exchange 1. The new item then shows in the fashion tab, which no
            // longer lists the one-piece.
            Assert.Contains(Host.Server.Requests, r => r.ToString() == "POST /api/users/@me/item-exchanges/1");
            TapAndLook("ItemExchangeCompletePopup(Clone)/Button0");
            TapAndLook("bottomMenu/btnItem");
            screen = TapAndLook("BtnFashion");
            Assert.Contains("しましまぼうし [tap]", screen);
            Assert.DoesNotContain("ワンピース", screen);
        }

        [Fact]
        public void AnExchangeTheUserCannotAffordSaysWhyAndSendsNothing()
        {
            ToItemTop();
            TapAndLook("BtnFashion");
            // The exchange button on an item shows a level refusal and leaves the scene as it is.
            string screen = TapAndLook("itemContainer/Exchange");
            Assert.Contains("txtMessage \"レベルが足りないため交換できません\"", screen);
            Assert.Equal("AvatarItem", Host.ActiveScene);
            TapAndLook("btnExchange");
            Assert.Equal("ItemExchangeDetail", Host.ActiveScene);
            screen = TapAndLook("しましまくつ");
            Assert.Contains("txtReason \"交換に必要なアイテムの数が足りません\"", screen);
            TapAndLook("ItemExchangeConfirmPopup(Clone)/Button0");
            // StartsWith covers an exchange post to any id, so no exchange of any kind may have
            // been sent.
            Assert.DoesNotContain(Host.Server.Requests, r => r.ToString().StartsWith("POST /api/users/@me/item-exchanges"));
        }

        [Fact]
        public void AGardenItemEvolvesThroughItsTreeInGardenEdit()
        {
            StartInTheRoom();
            TapAndLook("bottomMenu/btnGarden");
            HoldAndLook("400005");
            Assert.Equal("GardenEdit", Host.ActiveScene);
            // The evolution popup names the item and shows the material's owned count, here 3.
            string screen = TapAndLook("shinkaButton");
            Assert.Contains("itemNameText \"ベンチ\"", screen);
            Assert.Contains("owned1 \"所持 : 3\"", screen);
            screen = TapAndLook("shinkaPopup(Clone)/btnOK");
            // StartsWith allows anything after the material query (700001=3) on item 2005's
            // evolve.
            Assert.Contains(Host.Server.Requests, r => r.ToString().StartsWith("POST /api/users/@me/items/2005/evolve?700001=3"));
            // After evolving, the island's item list is saved again, and the layout shows 400006
            // in place of 400005.
            Assert.Contains(Host.Server.Requests, r => r.ToString() == "POST /api/users/@me/islands/1/items");
            Assert.Contains("txtMessage \"進化しました\"", screen);
            Assert.Contains("400006 [tap]", screen);
            Assert.DoesNotContain("400005 [tap]", screen);
            // The material count read back afterwards is 2.
            Assert.Equal(2, OwnedItemManager.Instance.GetCommodityItemCount(700001));
        }

        [Fact]
        public void AnEvolutionWithTooFewMaterialsSendsNothing()
        {
            string server = Copy("server");
            // An empty flower item list leaves the user without the evolution material, so the
            // popup shows 0 owned and no Button0.
            File.WriteAllText(Path.Combine(server, "GET", "api", "users", "@me", "items", "flower.json"), "[]");
            StartInTheRoom(server);
            TapAndLook("ballPrefab(Clone)");
            HoldAndLook("104");
            string screen = TapAndLook("shinkaButton");
            Assert.Contains("owned1 \"所持 : 0\"", screen);
            Assert.DoesNotContain("Button0", screen);
            Assert.DoesNotContain("進化しました", TapAndLook("shinkaPopup(Clone)/btnOK"));
            // Matching "/evolve" anywhere in the path covers every item, so no evolve of any kind
            // was sent.
            Assert.DoesNotContain(Host.Server.Requests, r => r.PathAndQuery.Contains("/evolve"));
        }

        [Fact]
        public void AnInteriorItemEvolvesThroughItsTreeInRoomEdit()
        {
            StartInTheRoom();
            // A tap on the ball comes before holding item 104; the hold enters RoomEdit.
            TapAndLook("ballPrefab(Clone)");
            HoldAndLook("104");
            Assert.Equal("RoomEdit", Host.ActiveScene);
            Assert.Contains("itemNameText \"いす\"", TapAndLook("shinkaButton"));
            string screen = TapAndLook("shinkaPopup(Clone)/btnOK");
            // A RoomEdit evolution saves all rooms' items instead of an island's.
            Assert.Contains(Host.Server.Requests, r => r.ToString().StartsWith("POST /api/users/@me/items/1004/evolve?700001=3"));
            Assert.Contains(Host.Server.Requests, r => r.ToString() == "POST /api/users/@me/rooms/all/items");
            Assert.Contains("txtMessage \"進化しました\"", screen);
            Assert.Contains("106 [tap]", screen);
            Assert.DoesNotContain("104 [tap]", screen);
        }
    }
}
