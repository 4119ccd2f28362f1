using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controllers.Common {
    /// <summary>
    /// UI tab button.
    /// </summary>
    public class UITabButton : UIImageButton {
        /// <summary>
        /// The data.
        /// </summary>
        public Data data;

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Selririx.Pocoran.Controllers.Common.UITabButton"/> is select.
        /// </summary>
        /// <value><c>true</c> if is select; otherwise, <c>false</c>.</value>
        public bool IsSelect {
            // Selection is read back from the sprite. If normalImage and selectedImage are the
            // same sprite, this reads true in both states. data must be set before use.
            get{ return this.imgButton.sprite == this.data.selectedImage; }
            set {
                if (value) {
                    this.imgButton.sprite = this.data.selectedImage;
                } else {
                    this.imgButton.sprite = this.data.normalImage;
                }
            }
        }

        /// <summary>
        /// The layout element.
        /// </summary>
        public LayoutElement layoutElement;

        /// <summary>
        /// Sets the data.
        /// </summary>
        /// <param name="data">Data.</param>
        public void setData(Data data) {
            // Assigning data does not change the shown sprite, so set IsSelect afterwards to apply
            // it.
            this.data = data;
        }

        /// <summary>
        /// Data.
        /// </summary>
        public class Data {
            public Sprite normalImage;
            public Sprite selectedImage;

            public string name;

            public Data parent;

            public bool IsChild {
                // A tab with no parent is a top-level tab.
                get{ return this.parent != null; }
            }
        }
    }
}
