namespace Selririx.Pocoran.Controllers.Common
{
	/// <summary>
	/// 左メニューのメッセージの出し方
	/// </summary>
	public enum MenuMessageMode
	{
		/// <summary>メニューを出している時だけ出す</summary>
		Default,
		/// <summary>いつも出す</summary>
		AlwaysDisplay,
		/// <summary>メニューを隠していても強制的に出す</summary>
		ForceDisplay
	}
}
