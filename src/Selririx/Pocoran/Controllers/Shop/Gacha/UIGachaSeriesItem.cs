/*
 * Shows one item of a gacha series. Its image and name come from the avatar master when the item
 * kind is Avatar, and from the interior master otherwise. It also marks whether the player already
 * owns it. The name turns white when the owned marker is visible and black when it is not.
 */
using UnityEngine;
using JsonFx;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Util;
using UnityEngine.UI;


/// <summary>
/// ガチャシリーズ選択時にボタンタイプのガチャの詳細表示を担当する。
/// </summary>
namespace Selririx.Pocoran.Controllers.Shop.Gacha
{
	public class UIGachaSeriesItem : UICommonButton
	{
        /// <summary>
        /// UI画像で各パーツの詳細表示を担当する。
        /// </summary>
		public UIImageItem imgItem;

        /// <summary>
        /// GameObjectで所持済みかどうかを表示する。
        /// </summary>
		public GameObject objHas;

        /// <summary>
        /// テキストでアイテムの名前を表示する。
        /// </summary>
        public Text txtName;

		/// <summary>
		/// Kept so other code can read which catalog entry this button shows.
		/// </summary>
		public GachaSeriesCatalog catalog;

        /// <summary>
        /// ガチャの情報を設定し画面に反映する。
        /// </summary>
        /// <param name="catalog">ガチャの情報を入力する。 <see cref="Selririx.Pocoran.Models.GachaSeriesCatalog"/></param>
		public void SetInfo (GachaSeriesCatalog catalog)
		{
			this.catalog = catalog;

			if (catalog.GetItemType () == Selririx.Pocoran.Model.ItemModel.ItemKind.Avatar) {
				imgItem.LoadFromItemMaster (catalog.GetItemModelCategorized ());
				txtName.text = catalog.GetItemModelCategorized ().name;
			} else {
				imgItem.LoadFromItemMaster (catalog.GetInterirorMaster ());
				txtName.text = catalog.GetInterirorMaster ().name;
			}

			objHas.SetActive (catalog.Has ());
			// This reads activeSelf right after SetActive, so the color follows the ownership
			// result just applied.
			txtName.color = !objHas.activeSelf ? Color.black : Color.white;
		}
	}
}
