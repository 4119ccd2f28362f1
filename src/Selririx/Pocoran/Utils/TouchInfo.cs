/*
 * Unity's touch phases plus None, for frames without input.
 */
namespace Selririx.Pocoran.Utils
{
	/// <summary>
	/// このフレームのタッチの状態
	/// </summary>
	public enum TouchInfo
	{
		None,
		Begin,
		Moved,
		Stationary,
		Ended,
		Canceled
	}
}
