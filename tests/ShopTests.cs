using System.IO;
using System.Linq;
using Pocoran.Player;
using Xunit;
using Xunit.Abstractions;

namespace Pocoran.Tests
{
    // The shops, gacha, diamonds, presents, gifts: each job from the Room as the player takes it.
    public class ShopTests : PlayerTest
    {
        public ShopTests(ITestOutputHelper output) : base(output) { }

        [Theory]
        [InlineData("Gacha", "GachaSeries")]
        [InlineData("Avatar", "AvatarShop")]
        [InlineData("Interior", "InteriorItemShop")]
        [InlineData("Garden", "GardenShop")]
        [InlineData("LikeLevel", "LikeLevelShop")]
        [InlineData("GachaRecycle", "GachaRecycle")]
        [InlineData("ItemExchange", "ItemExchangeSeries")]
        public void EachShopTopButtonLeadsToItsScreen(string button, string scene)
        {
            StartInTheRoom();
            TapAndLook("bottomMenu/btnShop");
            TapAndLook("ShopTop/" + button);
            Assert.Equal(scene, Host.ActiveScene);
        }

        [Fact]
        public void TakingOnePresentSendsItAndAddsItsCandy()
        {
            StartInTheRoom();
            TapAndLook("btnPresent");
            string screen = TapAndLook("present:キャンディ");
            Assert.Contains("キャンディ100個を受け取りました", screen);
            Assert.Contains(Host.Server.Requests, r => r.ToString() == "POST /api/users/@me/presents" && r.Body.Contains("presentBoxIds"));
            screen = TapAndLook("OK_ORANGE");
            Assert.DoesNotContain("present:キャンディ", screen);
            Assert.Contains("txtValue \"200\"", screen);
        }

        [Fact]
        public void TakingAllPresentsEmptiesTheBox()
        {
            StartInTheRoom();
            TapAndLook("btnPresent");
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
            TapAndLook("PurchaseAgeConfirmPopup(Clone)/Button0");
            Assert.Contains(Host.Server.Requests, r => r.ToString() == "GET /api/items?ag=tier1");
            string screen = TapAndLook("DiamondPopup(Clone)/container/prefab(Clone)");
            Assert.Contains("message \"ダイヤが購入できませんでした\"", screen);
            Assert.DoesNotContain(Host.Server.Requests, r => r.PathAndQuery.StartsWith("/api/purchase/confirm"));
            screen = TapAndLook("CLOSE");
            Assert.Contains("txtValue \"30\"", screen);
        }
    }
}
