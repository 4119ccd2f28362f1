namespace Selririx.Pocoran.Models
{
	/// <summary>
	/// ガチャチケットの種類
	/// </summary>
	public enum TicketType
	{
		/// <summary>
		/// Declaration order sets the numeric values: common is 0 and nonRestored is 1.
		/// </summary>
		common,
		nonRestored
	}
}
