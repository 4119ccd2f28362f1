using Selririx.Pocoran.Controller;

namespace Selririx.Pocoran.Controllers
{
  /// <summary>
  /// お部屋を訪ねる自分のプレイヤー。歩行とマネキン表示は PlayerBase が持つ。
  /// </summary>
  public class MyRoomPlayer : PlayerBase
  {
  }
}
