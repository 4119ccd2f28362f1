/*
 * Popup view that holds the Inspector references for an item detail: a title image with five
 * alternative sprites, the item image, name and description texts, three quantity texts and the
 * objects wrapping each of them; it defines no behavior of its own.
 */
using UnityEngine;
using UnityEngine.UI;

using Selririx.Pocoran.Controllers.Common;

namespace Selririx.Pocoran.Controllers.Item {
    public class ItemConsumeDetailPopup : BasicPopup {

        public Image imgTitle;

        public Sprite imgTitleFlowerbed;
        public Sprite imgTitleAthletic;
        public Sprite imgTitleGardening;
        public Sprite imgTitleFood;
        public Sprite imgTitleFlower;

        public UIImageItem imgItem;

        public Text txtName;
        public Text txtDescription;

        public Text ownedQuantity;
        public Text seedQuantity;
        public Text flowerQuantity;

        public GameObject objName;
        public GameObject objDescription;

        public GameObject objOwnedQuantity;
        public GameObject objSeedQuantity;
        public GameObject objFlowerQuantity;
    }
}
