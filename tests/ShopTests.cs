/*
 * Runs the shop, gacha, diamond, present and gift jobs from the Room, checking screen text,
 * recorded requests and the user's status and owned items after each step. The server field picks
 * the data that StartInTheRoom gets in the helpers and in some tests. Null means the shipped data,
 * while WithStatus or a test's own copy changes one answer first. The prices below follow from the
 * shipped 100 candy and 30 diamonds and the counts left after each trade.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Pocoran.Player;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Xunit;
using Xunit.Abstractions;

namespace Pocoran.Tests
{
    // The shops, gacha, diamonds, presents, gifts: each job from the Room as the player takes it.
    public class ShopTests : PlayerTest
    {
        public ShopTests(ITestOutputHelper output) : base(output) { }

        [Fact]
        public void TakingOnePresentSendsItAndAddsItsCandy()
        {
            // The shipped present box holds one present of 100 candy.
            StartInTheRoom();
            string screen = TapAndLook("btnPresent");
            Assert.Contains("txtName \"キャンディ\"", screen);
            Assert.Contains("txtCount \"100個\"", screen);
            screen = TapAndLook("present:キャンディ");
            Assert.Contains("キャンディ100個を受け取りました", screen);
            // Taking one present posts its box id under presentBoxIds.
            Assert.Contains(Host.Server.Requests, r => r.ToString() == "POST /api/users/@me/presents" && r.Body.Contains("presentBoxIds"));
            screen = TapAndLook("OK_ORANGE");
            Assert.DoesNotContain("present:キャンディ", screen);
            // Once the popup is closed, the taken present has left the list and candy has gone
            // from 100 to 200.
            Assert.Contains("txtValue \"200\"", screen);
        }

        [Fact]
        public void ThePresentBoxListsThreePresentsAtOnce()
        {
            // Replaces the shipped presents with three of different kinds (candy, diamonds and
            // item 301), and each must be listed by its own name.
            server = Copy("server");
            File.WriteAllText(Path.Combine(server, "GET", "api", "users", "@me", "presents.json"), "[{\"id\":1,\"kind\":\"candy\",\"point\":100},"
                + "{\"id\":2,\"kind\":\"diamond\",\"point\":10},{\"id\":3,\"kind\":\"item\",\"itemId\":301,\"point\":1}]");
            StartInTheRoom(server);
            string screen = TapAndLook("btnPresent");
            Assert.Contains("present:キャンディ", screen);
            Assert.Contains("present:ダイヤ", screen);
            Assert.Contains("present:クッキー", screen);
        }

        [Fact]
        public void ThePresentsAreShownAgainAfterTheEmptyTab()
        {
            StartInTheRoom();
            TapAndLook("btnPresent");
            // The right tab is empty. Going back left must list the present again, not leave the
            // list cleared.
            Assert.DoesNotContain("present:キャンディ", TapAndLook("btnRight"));
            Assert.Contains("present:キャンディ", TapAndLook("btnLeft"));
        }

        [Fact]
        public void TakingAllPresentsEmptiesTheBox()
        {
            StartInTheRoom();
            TapAndLook("btnPresent");
            // Take-all, then the result popup's first button, closes the box and adds the shipped
            // 100 candy for 200.
            TapAndLook("presentPopupPrefab(Clone)/btnGetAll");
            string screen = TapAndLook("allResultPopup(Clone)/Button0");
            Assert.DoesNotContain("presentPopupPrefab", screen);
            Assert.Contains("txtValue \"200\"", screen);
        }

        [Fact]
        public void BuyingDiamondsGoesThroughTheAgeCheckAndTheStoreAnswersUnpaid()
        {
            StartInTheRoom();
            TapAndLook("diamond/btnBuy");
            // The age check's first button leads to the tier1 item list. The store answers the
            // purchase as unpaid, so the failure message shows, no confirm request is sent and the
            // header still reads 30 after closing.
            TapAndLook("PurchaseAgeConfirmPopup(Clone)/Button0");
            Assert.Contains(Host.Server.Requests, r => r.ToString() == "GET /api/items?ag=tier1");
            string screen = TapAndLook("DiamondPopup(Clone)/container/prefab(Clone)");
            Assert.Contains("message \"ダイヤが購入できませんでした\"", screen);
            Assert.DoesNotContain(Host.Server.Requests, r => r.PathAndQuery.StartsWith("/api/purchase/confirm"));
            screen = TapAndLook("CLOSE");
            Assert.Contains("txtValue \"30\"", screen);
        }

        // GachaSeries from the shop top, its one series, GachaDetail, the roll.
        void OpenTheGacha()
        {
            // Uses the server field, so a test that set it through WithStatus rolls on that data
            // and any other test rolls on the shipped data.
            StartInTheRoom(server);
            TapAndLook("bottomMenu/btnShop");
            TapAndLook("ShopTop/Gacha");
            TapAndLook("btnPrefab(Clone)");
            Assert.Equal("GachaDetail", Host.ActiveScene);
            TapAndLook("btnRoll");
        }

        [Fact]
        public void AGachaRollWithDiamondsShowsThePrizeAndTheUserHasIt()
        {
            // 100 diamonds because the shipped 30 are too few for this roll. 100 falling to 50
            // shows the roll costs 50.
            server = WithStatus("diamond", 100);
            OpenTheGacha();
            TapAndLook("confirmPopupPrefab(Clone)/objDiamond");
            Assert.Contains(Host.Server.Requests, r => r.ToString() == "POST /api/v2/users/@me/gacha/1/diamond");
            string screen = TapAndLook("seaPrefab(Clone)");
            Assert.Contains("txtName \"いちごのリボン\"", screen);
            Assert.Contains("diamondValue \"50\"", screen);
            Assert.True(OwnedItemManager.Instance.HasIdentifiedItem(1601));
        }

        [Fact]
        public void AGachaTicketRollsTheGachaAndIsSpent()
        {
            OpenTheGacha();
            TapAndLook("confirmPopupPrefab(Clone)/objTicket");
            // A ticket roll posts to the gachaTicket endpoint with ticketType=common, and
            // afterwards the user's ticket list is empty.
            Assert.Contains(Host.Server.Requests, r => r.ToString() == "POST /api/v2/users/@me/gacha/1/gachaTicket" && r.Body.Contains("ticketType=common"));
            Assert.Contains("txtName \"いちごのリボン\"", TapAndLook("seaPrefab(Clone)"));
            Assert.Empty(UserDataManager.Instance.GetTicket());
        }

        [Fact]
        public void APrizeWithNoColorExchangeSaysNothingOfOne()
        {
            OpenTheGacha();
            TapAndLook("confirmPopupPrefab(Clone)/objTicket");
            Assert.DoesNotContain("色交換", TapAndLook("seaPrefab(Clone)"));
        }

        [Fact]
        public void ATrialRollIsReservedAndItsPrizeBoughtWithDiamonds()
        {
            OpenTheGacha();
            // The trial prize is offered for 30 diamonds. Accepting it posts the receive call for
            // roll 9001, brings diamonds from 30 to 0 and gives item 5002.
            string screen = TapAndLook("confirmPopupPrefab(Clone)/objTrial");
            Assert.Contains("purchaseConfirmText \"30 ダイヤで購入しますか？\"", screen);
            TapAndLook("trialConfirmPopupPrefab(Clone)/Button0");
            Assert.Contains(Host.Server.Requests, r => r.ToString() == "POST /api/users/@me/gacha/receive/9001");
            screen = TapAndLook("seaPrefab(Clone)");
            Assert.Contains("diamondValue \"0\"", screen);
            Assert.NotNull(OwnedItemManager.Instance.GetIdentifiedItemById(5002));
        }

        [Fact]
        public void AGachaRollWithoutEnoughDiamondsOffersToBuyThemAndSendsNothing()
        {
            OpenTheGacha();
            TapAndLook("confirmPopupPrefab(Clone)/objDiamond");
            // The shipped 30 diamonds are below the roll's 50, so the shortage popup opens. The
            // prefix check covers every gacha endpoint, so no roll of any kind may be sent.
            Assert.True(Host.Tap("DiamondShortPopup(Clone)/Button1"));
            Assert.DoesNotContain(Host.Server.Requests, r => r.PathAndQuery.StartsWith("/api/v2/users/@me/gacha/"));
        }

        [Fact]
        public void TheGardenShopShowsItsCatalogByTabAndTradesCandyForAnItem()
        {
            OpenTheGardenShop();
            TapAndLook("木のベンチ");
            TapAndLook("confirmPopupPrefab(Clone)/Button0");
            // Buying the bench (item 1621) with candy takes 100 down to 70, a price of 30.
            Assert.Contains(Host.Server.Requests, r => r.ToString() == "POST /api/users/@me/shop/purchase" && r.Body.Contains("1621"));
            Assert.Equal(70, UserDataManager.Instance.GetStatus().candy);
            Assert.True(OwnedItemManager.Instance.HasIdentifiedItem(1621));
        }

        [Fact]
        public void TheGardenShopWithoutEnoughCandySaysSoAndSendsNothing()
        {
            // 10 candy is below the bench's 30, so the shortage message shows on the bench tap
            // itself.
            server = WithStatus("candy", 10);
            OpenTheGardenShop();
            string screen = TapAndLook("木のベンチ");
            Assert.Contains("必要なアイテムが不足しています。", screen);
            // This tap's result is not asserted. Look runs frames before the check that no
            // purchase post went out.
            Host.Tap("confirmPopupPrefab(Clone)/Button0");
            Look();
            Assert.DoesNotContain(Host.Server.Requests, r => r.ToString() == "POST /api/users/@me/shop/purchase");
        }

        void OpenTheGardenShop()
        {
            StartInTheRoom(server);
            TapAndLook("bottomMenu/btnShop");
            TapAndLook("ShopTop/Garden");
            // Opens the garden shop on the data in the server field. The building tab must list
            // the bench.
            Assert.Contains("木のベンチ [tap]", TapAndLook("tabs/building"));
        }

        [Fact]
        public void TheLikeLevelShopListsItsLevelsItemsAndTradesOne()
        {
            server = WithStatus("likeLevelId", 2); // the rookie shop is the second like level's
            StartInTheRoom(server);
            TapAndLook("bottomMenu/btnShop");
            TapAndLook("ShopTop/LikeLevel");
            Assert.Contains("txtName \"ハートのランプ\"", TapAndLook("itemPrefab(Clone)/buyButton"));
            string screen = TapAndLook("confirmPopupPrefab(Clone)/Button0");
            Assert.Contains("message \"交換しました\"", screen);
            // The like level trade takes candy from 100 to 80 and gives item 1612.
            Assert.Equal(80, UserDataManager.Instance.GetStatus().candy);
            Assert.True(OwnedItemManager.Instance.HasIdentifiedItem(1612));
        }

        void OpenSendGift()
        {
            // Starts on the shipped data whatever the server field holds.
            StartInTheRoom();
            TapAndLook("bottomMenu/btnItem");
            TapAndLook("ItemTop/BtnFashion");
            TapAndLook("btnSendGift");
            Assert.Equal("SendGift", Host.ActiveScene);
        }

        [Fact]
        public void SendGiftListsTheGiftUsersAndAFriendIsChosen()
        {
            OpenSendGift();
            Assert.Contains("nameText \"ともだち\"", TapAndLook("selectFriendButton"));
            // StartsWith is used because more query may follow page=1.
            Assert.Contains(Host.Server.Requests, r => r.PathAndQuery.StartsWith("/api/users/@me/gift/users?page=1"));
            TapAndLook("cellPrefab(Clone)/selectButton");
            Assert.Contains("txtSelected \"ともだち\"", TapAndLook("GiftFriendSelectPopup(Clone)/Button0"));
        }

        [Fact]
        public void AnItemChosenForAFriendIsSentWithTheMessage()
        {
            OpenSendGift();
            TapAndLook("いちごのリボン");
            TapAndLook("GiftItemSelectPopup(Clone)/Button0");
            TapAndLook("cellPrefab(Clone)/selectButton");
            TapAndLook("GiftFriendSelectPopup(Clone)/Button0");
            // Host.Type returns whether messageField was there to type into.
            Assert.True(Host.Type("messageField", "よろしくね"));
            Assert.Contains("frindNameText \"ともだち\"", TapAndLook("confirmButton"));
            Assert.Contains("message \"プレゼントを送りました\"", TapAndLook("GiftConfirmPopup(Clone)/Button0"));
            // The gift post carries the chosen item's ownedIdentifiedItemId 1701, and after
            // closing, いちごのリボン no longer shows.
            Assert.Contains(Host.Server.Requests, r => r.ToString() == "POST /api/users/@me/gift" && r.Body.Contains("ownedIdentifiedItemId=1701"));
            Assert.DoesNotContain("いちごのリボン", TapAndLook("CLOSE"));
        }

        [Fact]
        public void AGiftReceivedShowsItsSendersMessage()
        {
            OpenSendGift();
            string screen = TapAndLook("しましまシャツ#2");
            // Tapping the received item fetches gift 7, whose sender's message is shown.
            Assert.Contains(Host.Server.Requests, r => r.ToString() == "GET /api/users/@me/gift/7");
            Assert.Contains("senderMessageText \"いつもありがとう\"", screen);
        }

        [Fact]
        public void GachaRecycleTradesTwoChosenItemsForANewOne()
        {
            StartInTheRoom();
            TapAndLook("bottomMenu/btnShop");
            TapAndLook("ShopTop/GachaRecycle");
            TapAndLook("いちごのリボン");
            TapAndLook("GiftItemSelectPopup(Clone)/Button0");
            TapAndLook("secondItemBGBtn");
            TapAndLook("しましまシャツ");
            TapAndLook("GiftItemSelectPopup(Clone)/Button0");
            TapAndLook("execGachaBtn");
            TapAndLook("GachaRecycleExecConfirmPopup(Clone)/Button0");
            // The recycle post must carry both chosen items, 1701 and 1702. After the animation
            // tap, 5004 is owned and 1701 is gone.
            Assert.Contains(Host.Server.Requests, r => r.ToString() == "POST /api/users/@me/gacha/recycle" && r.Body.Contains("1701") && r.Body.Contains("1702"));
            TapAndLook("recycleAnimController(Clone)");
            Assert.NotNull(OwnedItemManager.Instance.GetIdentifiedItemById(5004));
            Assert.Null(OwnedItemManager.Instance.GetIdentifiedItemById(1701));
        }

        void OpenTheInteriorShop()
        {
            // Uses the server field, so the shortage test can start with 10 diamonds.
            StartInTheRoom(server);
            TapAndLook("bottomMenu/btnShop");
            Assert.Contains("木のいす [tap]", TapAndLook("ShopTop/Interior"));
        }

        [Fact]
        public void TheInteriorShopBuysFurnitureWithDiamondsAndOffersToPlaceIt()
        {
            OpenTheInteriorShop();
            Assert.Contains("txtItemName \"木のいす\"", TapAndLook("木のいす"));
            // Buying 木のいす takes diamonds from 30 to 10, a price of 20, and gives item 6003. The
            // move popup must then offer its second button.
            string screen = TapAndLook("buyPopupPrefab(Clone)/Button0");
            Assert.Contains("diamondValue \"10\"", screen);
            Assert.NotNull(OwnedItemManager.Instance.GetIdentifiedItemById(6003));
            Assert.True(Host.Tap("movePopup(Clone)/Button1"));
        }

        [Fact]
        public void TheInteriorShopWithoutEnoughDiamondsOffersToBuyThem()
        {
            // 10 diamonds is below the chair's 20, so the shortage popup opens and no purchase is
            // posted.
            server = WithStatus("diamond", 10);
            OpenTheInteriorShop();
            TapAndLook("木のいす");
            Assert.True(Host.Tap("DiamondShortPopup(Clone)/Button1"));
            Look();
            Assert.DoesNotContain(Host.Server.Requests, r => r.ToString() == "POST /api/users/@me/shop/purchase");
        }

        [Fact]
        public void TheAvatarShopTriesOnAnItemSellsItForDiamondsAndOffersTheWardrobe()
        {
            StartInTheRoom(server);
            TapAndLook("bottomMenu/btnShop");
            TapAndLook("ShopTop/Avatar");
            Assert.Contains("txtSelected \"ほしのワンピース\"", TapAndLook("ほしのワンピース"));
            // The avatar purchase totals 20 diamonds, leaves 10 of 30 and gives item 6004. The end
            // popup's first button goes to AvatarItem.
            Assert.Contains("txtTotalDiamond \"20\"", TapAndLook("btnBuy"));
            string screen = TapAndLook("FashionShopConfirmPopup(Clone)/Button0");
            Assert.Contains("購入が完了しました。\\nお着がえページに移動しますか？", screen);
            Assert.Contains("diamondValue \"10\"", screen);
            Assert.NotNull(OwnedItemManager.Instance.GetIdentifiedItemById(6004));
            TapAndLook("buyEndPopupPrefab(Clone)/Button0");
            Assert.Equal("AvatarItem", Host.ActiveScene);
        }

        /// <summary>
        /// xUnit makes a new instance of the class for each test, so this starts null in every test
        /// unless that test sets it.
        /// </summary>
        string server;

        // A copy of the server's data where the user holds another count of diamonds or candy.
        string WithStatus(string field, long count)
        {
            // Copies the whole shipped server data first, so only status.json differs from it.
            string copy = Copy("server");
            string status = Path.Combine(copy, "GET", "api", "users", "@me", "status.json");
            // Every match of the quoted field, a colon, any spaces and digits is rewritten:
            // WithStatus("candy", 10) turns "candy": 100 into "candy": 10. A value that is not
            // plain digits does not match and is left as it is.
            File.WriteAllText(status, Regex.Replace(File.ReadAllText(status), "\"" + field + "\": *\\d+", "\"" + field + "\": " + count));
            return copy;
        }
    }
}
