namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// 一時的に操作できなくできるもの
	/// </summary>
	public interface ILockable
	{
		/// <summary>
		/// While true, the object is meant to ignore user operations.
		/// </summary>
		bool IsLock { get; set; }
	}
}
