/*
 * Plain holder that bundles an owned item, its limited item model and its gesture command.
 */
using Selririx.Pocoran.Controller;

namespace Selririx.Pocoran.Model
{
    /// <summary>
    /// 所有しているジェスチャー: 所有アイテム・アイテム情報・コマンドの組
    /// </summary>
    public class OwnedGesture
    {
        public OwnedMessageItem ownedItem;
        public ItemModelLimited itemModel;
        public GestureCommand command;
    }
}
