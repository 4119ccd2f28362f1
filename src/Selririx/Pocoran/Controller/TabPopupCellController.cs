/*
 * Implements a tab cell that opens an item tag popup for its key when clicked. In the popup's
 * callback it stores the chosen tag as the filter key, or clears it if none was chosen, and only
 * after a choice does it continue the normal click. Selecting the cell then shows the item
 * container for that key.
 */
namespace Selririx.Pocoran.Controller
{
	using Selririx.Framework;
	using Selririx.Pocoran.Manager;
	using Selririx.Pocoran.Managers;
    using Selririx.Pocoran.Model;
    using UniRx;
	using UnityEngine;

	/// <summary>
	/// アイテムタグのポップアップを表示する
	/// </summary>
	public class TabPopupCellController : TabItemCellController
	{
		/// <summary>
		/// アイテムタグの選択するポップアップ.
		/// </summary>
		public ItemTagPopupController popupPrefab;

		/// <summary>
		/// アイテムタグのキー保存用.
		/// </summary>
		public string itemTagKey;

		/// <summary>
		/// ポップアップの表示を行う.
		/// </summary>
		protected override void OnClickedAction(TabBaseCellController cell)
		{
			var info = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemTag(this.key);
			var popup = SingletonMonoBehaviour<PopupManager>.Instance.Create<ItemTagPopupController>(this.popupPrefab, null);
			popup.Init(info, () =>
				{
					if (popup.selected == null)
					{
						this.itemTagKey = string.Empty;
					}
					else
					{
						// Joins the group and tag with a hyphen: group color and tag red give
						// color-red.
						this.itemTagKey = string.Format("{0}-{1}", info.GroupName, popup.selected.TagName);
						base.OnClickedAction(cell);
					}
				});
		}

		/// <summary>
		/// 選択されたらタグで絞り込みを行う.
		/// </summary>
		public override void OnSelect(bool value)
		{
			// Only selection (true) acts; deselection does nothing.
			if (value)
			{
				if (this.itemController != null)
				{
					this.itemController.Show(this.itemTagKey);
				}
			}
		}
	}
}
