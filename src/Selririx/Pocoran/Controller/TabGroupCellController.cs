/*
 * A tab that owns a nested TabGroupController. Selecting it shows the nested tabs and selects the
 * one at defaultIndex, while deselecting hides them and resets defaultIndex to 0. defaultIndex
 * tracks whichever nested tab becomes current through onTabChange, so returning to this tab
 * reopens the last nested tab unless this tab was deselected in between. Dispose and ReleaseImages
 * are passed down to the nested group.
 */
namespace Selririx.Pocoran.Controller
{
    using UnityEngine;
    using System;
    using Selririx.Pocoran.Controllers.Common;

    public class TabGroupCellController : TabBaseCellController
    {
        public TabGroupController groups = null;

        public int defaultIndex = 0;

        public TabBaseCellController CurrentIndex
        {
            get
            {
                return this.groups.Current;
            }
        }

        public override void OnSelect(bool value)
        {
            if (this.groups == null)
            {
                return;
            }

            this.groups.Show = value;
            if (value)
            {
                this.SetIndex(this.defaultIndex);
            }
            else
            {
                // This runs whenever another tab in the parent group becomes current, because the
                // parent's Current setter sets Select on every tab.
                this.defaultIndex = 0;
            }
        }

        public override void Init(TabGroupController controller, Func<bool> onClickedTerm)
        {
            base.Init(controller, onClickedTerm);

            if (this.groups != null)
            {
                this.groups.Init(onClickedTerm);
                this.groups.onTabChange += tab =>
                {
                    // IndexOf gives -1 for a tab not in the list, and SetIndex ignores that value
                    // later.
                    this.defaultIndex = groups.tabs.IndexOf(tab);
                };
            }
        }

        public void SetIndex(int index)
        {
            if (this.groups == null || this.groups.tabs == null || this.groups.tabs.Count == 0
                || index < 0 || index >= this.groups.tabs.Count)
            {
                return;
            }

            var tab = this.groups.tabs[index];
            this.groups.Current = tab;
        }

        public void SetTab(string key)
        {
            if (this.groups == null || this.groups.tabs == null)
            {
                return;
            }

            this.SetTab(this.groups.tabs.Find(a => a.key == key));
        }

        public void SetTab(TabBaseCellController cell)
        {
            if (cell != null && this.groups == null || this.groups.tabs == null || !this.groups.tabs.Contains(cell))
            {
                return;
            }

            this.groups.Current = cell;
        }
        
        public void ShowAndSetTab(TabGroupController parent, string key)
        {
            // defaultIndex holds the key's index only while parent.Current = this runs, because
            // that call's OnSelect(true) selects the nested tab. The saved value is then restored.
            // An unknown key opens the saved index instead.
            var defaultIndex = this.defaultIndex;
            var cell = this.groups.tabs.Find(a => { return a.key == key; });
            if (cell != null)
            {
                this.defaultIndex = groups.tabs.IndexOf(cell);
            }
            parent.Current = this;
            this.defaultIndex = defaultIndex;
        }

        public override void Dispose()
        {
            base.Dispose();
            if (this.groups != null)
            {
                this.groups.Dispose();
            }
        }

        public override void ReleaseImages()
        {
            base.ReleaseImages();
            if (this.groups != null)
            {
                this.groups.ReleaseImages();
            }
        }
    }
}
