using Pocoran.Player;
using Xunit;
using Xunit.Abstractions;

namespace Pocoran.Tests
{
    public class RouteTests : PlayerTest
    {
        public RouteTests(ITestOutputHelper output) : base(output) { }

        [Fact]
        public void TheBottomMenuLeadsFromTheRoomToTheGardenTheShopsAndTheItemsAndBack()
        {
            StartInTheRoom();
            TapAndLook("bottomMenu/btnGarden");
            Assert.Equal("Garden", Host.ActiveScene);
            TapAndLook("bottomMenu/btnShop");
            Assert.Equal("ShopTop", Host.ActiveScene);
            TapAndLook("ShopTop/menu/btnItem");
            Assert.Equal("ItemTop", Host.ActiveScene);
            TapAndLook("ItemTop/menu/btnRoom");
            Assert.Equal("Room", Host.ActiveScene);
        }
    }
}
