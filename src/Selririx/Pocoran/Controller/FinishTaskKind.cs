/*
 * Enumerates how a task ended: success (zero), failure or abort.
 */
namespace Selririx.Pocoran.Controller
{
	public enum FinishTaskKind
	{
		Success = 0,
		Fail,
		Abort,
	}
}
