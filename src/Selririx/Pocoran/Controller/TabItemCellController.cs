/*
 * When selected, tells itemController to show the content for this tab's key and logs a tab click
 * event with that key. Deselection does nothing.
 */
namespace Selririx.Pocoran.Controller
{
    using UnityEngine;
    using System;
    using Selririx.Pocoran.Controllers.Common;
    using Selririx.Pocoran.Util;

    public class TabItemCellController : TabBaseCellController
    {
        public TabItemContainerBase itemController = null;

        public override void OnSelect(bool value)
        {
            if (value && this.itemController != null)
            {
                this.itemController.Show(this.key);

                ColomeGAUtil.LogEventWithCustomDim(ColomeGAEvent.Category.Tab.ToString(), ColomeGAEvent.Action.Click.ToString(), this.key);
            }
        }
    }
}
