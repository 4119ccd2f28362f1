/*
 * Base for stamp book cells: Init receives the owning view, and UpdateParam redraws the cell for a
 * row index. Both do nothing by default.
 */
namespace Selririx.Pocoran.Controllers.StampItemCell
{
    public class StampCellBase : Selririx.Framework.UIMonoBehaviour
    {
		public virtual void Init(StampView view) { }

		public virtual void UpdateParam(int idx) { }
	}
}
