/*
 * Standalone bottom menu; Start runs Init with null and an always-true condition.
 */
namespace Selririx.Pocoran.Controllers.Common
{
    /// <summary>
    /// 共通メニューを介さず単独で置かれる下メニュー（ショップ・アイテム画面）.
    /// 自分でボタンを設定する
    /// </summary>
    public class SingleBottomMenu : BottomMenu
    {
        private void Start()
        {
            Init(null, () => true);
        }
    }
}
