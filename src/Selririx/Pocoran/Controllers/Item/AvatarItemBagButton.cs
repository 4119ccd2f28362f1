/*
 * Shows one owned fashion item in a bag list. CreateData packs both equipped-id lists and the item
 * into a dictionary, which Init unpacks before calling Refresh. Refresh loads the image from the
 * item's master and shows the equipped mark when the item's id is in either list.
 */
using System.Collections.Generic;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controllers.Item {
    public class AvatarItemBagButton : UIItemButton {
        private List<long> equiped;
        private List<long> otherEquiped;

        public Model.ItemModelCategorized master;
        public OwnedFashionItem info;
        public UIImageItem imgItem;
        public Image imgEquiped;
        private Dictionary<string,object> data ;

        /// <summary>
        /// False when equiped is null. Otherwise otherEquiped must also be non-null, since Contains
        /// is called on it.
        /// </summary>
        public bool isEquiped
        {
            get
            {
                if(null==equiped){return false;}
                return equiped.Contains(info.id) || otherEquiped.Contains(info.id);
            }
        }

        public static System.Collections.Generic.Dictionary<string, object> CreateData(System.Collections.Generic.List<long> equiped, System.Collections.Generic.List<long> otherEquiped, Selririx.Pocoran.Models.OwnedFashionItem info) 
        {
            var data = new System.Collections.Generic.Dictionary<string, object>();
            data["equiped"] = equiped;
            data["otherEquiped"] = otherEquiped;
            data["info"] = info;
            return data;
        }

        public override void Init(System.Collections.Generic.Dictionary<string, object> data)
        {
            this.data = data;
            // A missing key throws, while a value of the wrong type becomes null through the "as"
            // cast. A null info makes GetMaster throw.
            equiped = data["equiped"] as List<long>;
            otherEquiped = data["otherEquiped"] as List<long>;
            info = data["info"] as OwnedFashionItem;
            master = info.GetMaster();
            Refresh();
        }

        public override void Refresh()
        {
            // A missing or empty list is re-read from the stored dictionary before the equipped
            // check.
            if(null==equiped || equiped.Count==0)
            {
                if(null!=data && data["equiped"] != null)
                {
                    equiped = equiped = data["equiped"] as List<long>;
                }
            }
            imgItem.LoadFromItemMaster(master);
            imgEquiped.enabled = isEquiped;
        }
    }
}
