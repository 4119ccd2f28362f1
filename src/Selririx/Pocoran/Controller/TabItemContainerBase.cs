/*
 * Content area that a TabItemCellController tells which key to show.
 */
namespace Selririx.Pocoran.Controller
{
    using UnityEngine;
    using Selririx.Framework;
    using Selririx.Pocoran.Controllers.Common;

    public abstract class TabItemContainerBase : UIMonoBehaviour
    {
        public abstract void Show(string key);
    }
}
