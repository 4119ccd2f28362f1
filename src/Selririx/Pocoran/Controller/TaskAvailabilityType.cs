/*
 * Kinds of tasks whose availability is checked with the server before play.
 */
namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// 遊ぶ前に遊べるかをサーバーに確かめるタスクの種類
	/// </summary>
	public enum TaskAvailabilityType
	{
		None,
		Labyrinth,
		PoolJumper
	}
}
