/*
 * Shows one owned garden item in a bag list. CreateData packs the list of arranged ids and the
 * item, and Init unpacks them and calls Refresh. Refresh hides the button for a missing item or an
 * id of zero or below. Otherwise it shows the image and, if the id is already arranged, disables
 * the button, grays the sprite and tints the background.
 */
using System.Collections.Generic;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Data;
using Selririx.Pocoran.Models;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Controllers.Item {
    public class GardenItemBagButton : UIItemButton {
        public Image imgBackground;
        public UIImageItem imgItem;
        public OwnedGardenItem info;
        public Text txtId;
        public Material grayScale;
        private List<long> arranged;
        /// <summary>
        /// arranged must be non-null whenever info is valid, since Refresh reads this three times.
        /// </summary>
        public bool IsArranged { get { return arranged.Contains(info.id); } }

        public static System.Collections.Generic.Dictionary<string, object> CreateData(System.Collections.Generic.List<long> arranged, Selririx.Pocoran.Models.OwnedGardenItem info) 
        {
            var data = new System.Collections.Generic.Dictionary<string, object>();
            data["arranged"] = arranged;
            data["info"] = info;
            return data;
        }

        public override void Init(System.Collections.Generic.Dictionary<string, object> data)
        {
            arranged = data["arranged"] as List<long>;
            info = data["info"] as OwnedGardenItem;
            Refresh();
        }

        public override void Refresh()
        {
            // A hidden button is not reactivated by a later Refresh with valid info.
            if(null == info || info.id <= 0)
            {
                gameObject.SetActive(false);
                return;
            }

            imgItem.LoadFromItemMaster(info.GetMaster());
            txtId.text = info.itemId.ToString();
            // The item id is written to the label, but the label stays hidden.
            txtId.gameObject.SetActive(false);
            btn.interactable = !IsArranged;
            imgItem.spriteImage.material = IsArranged ? grayScale : null;
            imgBackground.color = IsArranged ? new Color(0.87f, 0.86f, 0.86f, 1f): Color.white;
        }
    }
}
