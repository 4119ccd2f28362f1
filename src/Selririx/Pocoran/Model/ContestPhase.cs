/*
 * Ordered stages of a contest; Unknown is the default zero value.
 */
namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// コーデコンテストの進行段階
	/// </summary>
	public enum ContestPhase
	{
		Unknown,
		Preparation,
		Entry,
		Vote,
		Aggregation,
		Result,
		End
	}
}
