
/*
 * Pairs an item id with the quantity required of it, both stored as 64-bit values.
 */
namespace Selririx.Pocoran.Models
{
	public class RequiredCommodity
	{
		public RequiredCommodity() {
		}
		public long itemId {
			get;
			set;
		}
		public long quantity {
			get;
			set;
		}
	}
}
