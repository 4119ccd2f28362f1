namespace Selririx.SQLite
{
	/// <summary>
	/// データベースを読み込み専用で開くか書き込みで開くか
	/// </summary>
	public enum StorageUsage
	{
		ForRead,
		ForWrite
	}
}
