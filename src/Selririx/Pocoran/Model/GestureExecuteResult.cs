/*
 * Holds a single field, the owned message item recorded as spent.
 */
namespace Selririx.Pocoran.Model
{
	public class GestureExecuteResult
	{
		public OwnedMessageItem spentMessageItem;
	}
}
