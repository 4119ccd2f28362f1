namespace Selririx.Pocoran.Controller
{
    /// <summary>
    /// 全てのジェスチャー表示を強制的に閉じさせる
    /// </summary>
    public class GestureCloseOrder
    {
    }
}
