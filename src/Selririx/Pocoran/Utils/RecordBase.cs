/*
 * Empty base marking classes Rdb stores as local database records.
 */
namespace Selririx.Pocoran.Utils {
	public class RecordBase {
	}
}
