namespace Selririx.Pocoran.Controllers.Island
{
	/// <summary>
	/// 島のつなぎ目の状態
	/// </summary>
	public enum ConnectState
	{
		/// <summary>何もつながっていない</summary>
		None,
		/// <summary>島(陸)につながる</summary>
		ConnectLand,
		/// <summary>小島につながる</summary>
		ConnectSmallLand
	}
}
