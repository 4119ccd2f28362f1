/*
 * Pluggable handling for a task that lacks an item, which signals its end through onCompleted.
 */
namespace Selririx.Pocoran.Controller
{
    /// <summary>
    /// タスクに必要なアイテムが足りないときの振る舞い
    /// </summary>
    public interface IBehaviorInItemsNotEnough
    {
        void Invoke(Pocoran.Model.ItemModel item, System.Action onCompleted);
    }
}
