/*
 * Pairs a tag string with a list of item data; the constructor keeps the exact list reference it
 * is given.
 */
using System.Collections.Generic;

namespace Selririx.Pocoran.Controllers.InteriorShop
{
    public class ItemCategory
    {
        public string tag;
        public List<ItemData> datas;

		public ItemCategory(string tag, List<ItemData> datas)
		{
			this.tag = tag;
			this.datas = datas;
		}
    }
}
