/*
 * None is the first member, so it is the default value of an unset TapObjectKind.
 */
namespace Selririx.Pocoran.Brains
{
	/// <summary>
	/// お出かけでタップしたものの種類
	/// </summary>
	public enum TapObjectKind
	{
		None,
		Field,
		TaskObject,
		NonTaskObject,
		GreetingBalloon,
		Raid,
		VoteObject
	}
}
