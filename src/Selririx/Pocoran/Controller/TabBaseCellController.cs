/*
 * Base for a tab button whose selected state lives in its image. Setting Select swaps between
 * spriteOn and spriteOff and then calls OnSelect. A click makes this cell the Current of the
 * owning TabGroupController.
 */
namespace Selririx.Pocoran.Controller
{
    using System;
    using Selririx.Pocoran.Controllers.Common;
    using UnityEngine;
    using UnityEngine.UI;

    public abstract class TabBaseCellController : UICommonButton
    {
        public TabGroupController controller = null;
        public string key = null;

        public Image imgButton = null;
        public Sprite spriteOn = null;
        public Sprite spriteOff = null;

        public virtual bool Select
        {
            get
            {
                // State is read back from the sprite, so if spriteOn and spriteOff are the same
                // sprite this always returns true.
                return this.imgButton.sprite == this.spriteOn;
            }
            set
            {
                this.imgButton.sprite = value ? this.spriteOn : this.spriteOff;
                this.OnSelect(value);
            }
        }

        public abstract void OnSelect(bool value);

        public virtual void Init(TabGroupController controller, Func<bool> onClickedTerm)
        {
            this.controller = controller;

            this.SetAction<TabBaseCellController>(OnClickedAction, onClickedTerm);
        }

        public void SetKey(string key)
        {
            this.key = key;
        }

        protected virtual void OnClickedAction(TabBaseCellController cell)
        {
            // Before Init assigns a group, the click changes nothing.
            if (this.controller != null)
            {
                this.controller.Current = cell;
            }
        }

        public override void ReleaseImages()
        {
            // Clears the sprite on the image, then drops the image and both sprite references.
            base.ReleaseImages();

            if (this.imgButton != null)
            {
                this.imgButton.sprite = null;
                this.imgButton = null;
            }

            this.spriteOn = null;
            this.spriteOff = null;
        }
    }
}
