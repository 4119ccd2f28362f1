/*
 * Shows one item's image and name in a thumbnail, optionally with a count line. Both Initialize
 * overloads share LoadImage, and only the three-argument form turns on and fills quantityText.
 */
using UnityEngine;
using UnityEngine.UI;

using Selririx.Framework;

using Selririx.Pocoran.Models;
using Selririx.Pocoran.Models.GardenShop;

using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Controllers.Common;

namespace Selririx.Pocoran.Controllers.Outing
{
	public class ItemThumbnail : UIMonoBehaviour
	{
		// ----------------------------------------
		// 変数とか

		// 画像
		public UIImageItem image;

		// / アイテム名
		public Text nameText;

		// / 所持数
		public Text quantityText;

		//
		// ----------------------------------------

		// ----------------------------------------
		// 関数とか

		/// <summary>
		/// アイテムデータをもとに初期化
		/// </summary>
		/// <param name="data">データ自体</param>
		public void Initialize( Selririx.Pocoran.Model.ItemModel data )
		{
			// Sets only the image and name; quantityText is left in whatever state it already had.
			LoadImage( data );
		}

		/// <summary>
		/// アイテムデータをもとに初期化
		/// </summary>
		/// <param name="data">データ自体</param>
		/// <param name="itemCount">持ってる数</param>
		/// <param name="quantity">使用数</param>
		public void Initialize( Selririx.Pocoran.Model.ItemModel data , int itemCount , int quantity )
		{
			// イメージ読み込み
			LoadImage( data );

			// 個数表示
			quantityText.gameObject.SetActive( true );
			// The held count comes first and the used count second, so itemCount 5 and quantity 2
			// give "5 / 2".
			quantityText.text = string.Format( "{0} / {1}" , itemCount , quantity );
		}

		/// <summary>
		/// 画像読み込み
		/// </summary>
		/// <param name="data">データ</param>
		private void LoadImage( Selririx.Pocoran.Model.ItemModel data )
		{
			image.LoadFromItemMaster( data );
			// Vector4.one is opaque white, so the sprite is drawn in its own colours with no tint.
			image.spriteImage.color = Vector4.one;
			// Keeps the sprite's proportions inside the image rect instead of stretching it to
			// fill.
			image.spriteImage.preserveAspect = true;

			nameText.text = data.name;
		}
	}
}
