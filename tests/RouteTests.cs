/*
 * Walks every menu route from the Room, checking the active scene after each tap. It goes through
 * the bottom menu to the Garden and the shop top, opens each shop entry and comes back by the
 * header, then goes to the item top and back to the Room.
 */
using Pocoran.Player;
using Xunit;
using Xunit.Abstractions;

namespace Pocoran.Tests
{
    public class RouteTests : PlayerTest
    {
        public RouteTests(ITestOutputHelper output) : base(output) { }

        [Fact]
        public void TheMenusLeadFromTheRoomToEachScreenAndTheHeadersBack()
        {
            StartInTheRoom();
            TapAndLook("bottomMenu/btnGarden");
            Assert.Equal("Garden", Host.ActiveScene);
            TapAndLook("bottomMenu/btnShop");
            Assert.Equal("ShopTop", Host.ActiveScene);
            // The array holds pairs: a button under ShopTop, then the scene it must open.
            // GachaRecycle's button and its scene share one name.
            var routes = new[] { "Gacha", "GachaSeries", "Avatar", "AvatarShop", "Interior", "InteriorItemShop", "Garden", "GardenShop",
                "LikeLevel", "LikeLevelShop", "GachaRecycle", "GachaRecycle", "ItemExchange", "ItemExchangeSeries" };
            // The loop steps by two, so routes[i] is the button and routes[i + 1] the scene. The
            // 14 names give 7 round trips, and each one must end back on ShopTop.
            for (int i = 0; i < routes.Length; i += 2)
            {
                TapAndLook("ShopTop/" + routes[i]);
                Assert.Equal(routes[i + 1], Host.ActiveScene);
                TapAndLook("header/btnBack");
                Assert.Equal("ShopTop", Host.ActiveScene);
            }
            // The Room is reached three ways here: back from ShopTop, the item top's room button,
            // and back from the item top.
            TapAndLook("header/btnBack");
            Assert.Equal("Room", Host.ActiveScene);
            TapAndLook("bottomMenu/btnShop");
            TapAndLook("ShopTop/menu/btnItem");
            Assert.Equal("ItemTop", Host.ActiveScene);
            TapAndLook("ItemTop/menu/btnRoom");
            Assert.Equal("Room", Host.ActiveScene);
            TapAndLook("bottomMenu/btnItem");
            TapAndLook("header/btnBack");
            Assert.Equal("Room", Host.ActiveScene);
        }
    }
}
