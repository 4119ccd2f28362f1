using System;

namespace Selririx.Pocoran.Models {
    //商品を買った
    [Serializable]
    public class OwnedCommodityResult {
        /// <summary> 商品ID </summary>
        public long itemId { get; set; }
        /// <summary> 個数 </summary>
        public long quantity { get; set; }
    }
}
