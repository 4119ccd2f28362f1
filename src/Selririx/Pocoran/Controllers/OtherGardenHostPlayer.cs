namespace Selririx.Pocoran.Controllers
{
    /// <summary>
    /// 訪問先の庭にいるホストのプレイヤー. 部屋のホストと同じく歩き回り、タップでプロフィールを出す
    /// </summary>
    public class OtherGardenHostPlayer : OtherRoomHostPlayer
    {
    }
}
