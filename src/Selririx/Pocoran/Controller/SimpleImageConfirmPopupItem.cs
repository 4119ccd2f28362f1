/*
 * Image kinds for consumables shown in a confirmation popup.
 */
namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// 確認ポップアップに出す消費物の画像の種類(SimpleImageConfirmPopupController.ItemImageFiles の順)
	/// </summary>
	public enum SimpleImageConfirmPopupItem
	{
		Candy,
		Diamond,
		Point,
		Other
	}
}
