/*
 * Bag cell for one owned interior item. CreateData packs the arranged id list and the item under
 * the keys that Init reads back. Init resolves the master record and draws the cell. Refresh hides
 * the cell when there is no item or its id is zero or less, and greys out and disables an item
 * whose id is in the arranged list.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Selririx.Pocoran.Models;
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Model;


namespace Selririx.Pocoran.Controllers.Item
{
	public class InteriorItemBagButton : UIItemButton {

		private List<long> arranged;

		public ItemModelTerritory    master;
		public OwnedInteriorItem     info;

		public Image         imgBackground;
		public UIImageItem   imgItem;
		public Text          txtItemId;

		public Material      grayScale;

		public bool IsArranged {
			get {
				// A linear search of the arranged list runs on each access, and Refresh reads this
				// property three times.
				return arranged.Contains (info.id);
			}
		}
	
		public static Dictionary<string, object> CreateData( List<long> arranged,  OwnedInteriorItem info) {
			var dict = new Dictionary<string, object> ();

			dict ["arranged"] = arranged;
			dict ["info"] = info;

			return dict;
		}

		public override void Init (Dictionary<string, object> data) {
			arranged = data ["arranged"] as List<long>;
			info = data ["info"] as OwnedInteriorItem;
			master = info.GetMaster ();

			Refresh ();
		}

		public override void Refresh ()
		{
			if( info == null || info.id <= 0 ) {
				this.gameObject.SetActive (false);
				return;
			}

			imgItem.LoadFromItemMaster (master);
			txtItemId.text = master.GetItemId ().ToString ();
			// The id text is filled in but kept hidden.
			txtItemId.gameObject.SetActive (false);

			btn.interactable       = !IsArranged;
			imgItem.spriteImage.material = IsArranged ? grayScale : null;
			imgBackground.color    = IsArranged ? new Color (0.87f, 0.86f, 0.86f) : Color.white;
		}
	}
}
