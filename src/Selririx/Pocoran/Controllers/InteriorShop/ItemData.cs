/*
 * Wraps a string-keyed dictionary as a typed item record. Every property except Image reads and
 * writes one dictionary entry, so setters change the dictionary passed to the constructor and
 * reads see any outside change to it. Reads go through the GetInt and GetString helpers, while
 * Image is kept in its own field outside the dictionary.
 */
using System.Collections.Generic;
using UnityEngine;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Controllers.InteriorShop
{
    public class ItemData
    {
		private Dictionary<string, object> info;
        private Sprite image;

		public ItemData(Dictionary<string, object> info) 
		{
			this.info = info;
		}

        public int Id
        {
            get { return info.GetInt("id"); }
			set { info["id"] = value; }
        }

		public string Category
		{
			get { return info.GetString("category"); }
			set { info["category"] = value; }
		}

        public string Name
        {
            get { return info.GetString("item_name_key"); }
			set { info["item_name_key"] = value; }
        }

        public Sprite Image
        {
            get { return image; }
			set { image = value; }
        }

		public int Price
		{
			get { return info.GetInt("item_price_key"); }
			set { info["item_price_key"] = value; }
		}

		public int Num
		{
			get { return info.GetInt("item_num"); }
			set { info["item_num"] = value; }
		}

		public int SortNo
		{
			get { return info.GetInt("sort_number"); }
			set { info["sort_number"] = value; }
		}

		public bool IsNew 
		{
			// IsNew is stored as the integer 1 or 0, and any stored value other than 1 reads back
			// as false.
			get { return info.GetInt("new") == 1; }
			set { info["new"] = (value) ? 1 : 0; }
		}
    }
}
