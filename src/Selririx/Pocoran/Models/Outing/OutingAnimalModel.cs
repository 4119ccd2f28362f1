/*
 * Plain data record for an outing animal: id, name, isometric position, instance and sorting
 * order.
 */
namespace Selririx.Pocoran.Models.Outing
{
	public class OutingAnimalModel
	{
		public long id;
		public string name;
		public IsometricPosition position;
		public FieldObjectInstance instance;
		public int sortingOrder;
	}
}
