namespace Selririx.Pocoran.Controllers.Common
{
	/// <summary>
	/// 画像のボタン
	/// </summary>
	public class UIImageButton : UIButtonBase<UIImageButton>
	{
	}
}
