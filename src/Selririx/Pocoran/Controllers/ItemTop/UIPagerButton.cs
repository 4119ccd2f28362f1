/*
 * Pager dot button whose selected state exists only as which of two sprites it shows.
 */
using Selririx.Pocoran.Controllers.Common;


using UnityEngine;
using UnityEngine.UI;

using Selririx.Framework;


namespace Selririx.Pocoran.Controllers.ItemTop {
    public class UIPagerButton : UIImageButton {
        public class Data {
            public Sprite normalImage;
            public Sprite selectedImage;
        }

        public Data data;
        public int selectedIndex;

        public bool IsSelect {
            get {
                // Needs data to be set first; if both sprites are the same, this reports selected
                // either way.
                return imgButton.sprite == data.selectedImage;
            }
            set {
                imgButton.sprite = value ? data.selectedImage : data.normalImage;
            }
        }

        public void setData(Data data) {
            this.data = data;

        }
    }
}
