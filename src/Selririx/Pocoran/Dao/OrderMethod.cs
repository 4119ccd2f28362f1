namespace Selririx.Pocoran.Dao
{
	/// <summary>
	/// 一覧の並び順. 名前のまま API の並び順パラメータになる
	/// </summary>
	public enum OrderMethod
	{
		/// <summary>
		/// Renaming any member changes the value sent, so the names must stay as the server expects
		/// them.
		/// </summary>
		relatedAtDesc,
		relatedAtAsc,
		name
	}
}
