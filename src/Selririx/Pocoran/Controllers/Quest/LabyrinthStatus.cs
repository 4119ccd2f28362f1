namespace Selririx.Pocoran.Controllers.Quest
{
	/// <summary>
	/// 迷宮の進み具合
	/// </summary>
	public enum LabyrinthStatus
	{
		/// <summary>
		/// Default value, and remains so until LabyrinthStart sets Playing.
		/// </summary>
		None,
		Playing,
		Clear
	}
}
