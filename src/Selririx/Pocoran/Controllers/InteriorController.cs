namespace Selririx.Pocoran.Controllers
{
	/// <summary>
	/// 部屋に置く家具(扉を含む)の制御. 配置・移動はグリッドアイテムと同じ
	/// </summary>
	public class InteriorController : GridItemController
	{
	}
}
