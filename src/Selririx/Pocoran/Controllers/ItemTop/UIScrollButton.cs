/*
 * Scroll banner button that carries an id and a banner sprite in its Data; setData only stores the
 * reference.
 */
using Selririx.Pocoran.Controllers.Common;


using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controllers.ItemTop {
    public class UIScrollButton : UICommonButton {
        public class Data {
            public long id; 
            public Sprite imgBanner;
        }

        public Data data;

        

        public void setData(Data data) {
            this.data = data;
            
        }
    }
}
