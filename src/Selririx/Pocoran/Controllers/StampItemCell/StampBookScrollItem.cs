/*
 * Holds one stamp book row slot and the cell instance drawn in it. Initialize creates the cell for
 * a book type, rebuilding it only when the type or view changes. UpdateParam forwards the row
 * index to that cell, so Initialize must have run first.
 */
using UnityEngine;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Util;
using UnityEngine.UI;
using Selririx.Pocoran.Controllers.StampItemCell;
using Selririx.Framework;

namespace Selririx.Pocoran.Controllers.StampItemCell
{
	/// <summary>
	/// 要素の初期化を行い、該当する要素を返す
	/// </summary>
	public class StampBookScrollItem : UIMonoBehaviour
	{
		/// <summary>
		/// スタンプブック通常表示
		/// </summary>
		[SerializeField]
		private StampBookItemCell bookItemCellPrefab;
        /// <summary>
        /// スタンプブック スナップ・ランクイン表示
        /// </summary>
        [SerializeField]
        private CoordinateSnapRankInItemCell coordinateSnapRankinCellPrefab;

        private BookType type;
		private StampCellBase cell;
		private StampView view;

		/// <summary>
		/// 要素の設定
		/// </summary>
		/// <param name="type">要素タイプ</param>
		public void Initialize(BookType type, StampView view)
		{
			// This early return keeps the existing cell when nothing has changed, avoiding a
			// destroy and instantiate on every reuse.
			if ((this.type == type) && (this.view == view)) {
				return;
			}

			if (cell != null) {
				Destroy(cell.gameObject);
			}

			this.view = view;
			this.type = type;
			cell = InstantiateCell (type);
			// Passing false keeps the prefab's local layout under this slot instead of preserving
			// its world position.
			cell.transform.SetParent (this.transform, false);
			cell.Init (view);
		}

		/// <summary>
		/// 要素を更新する
		/// </summary>
		public void UpdateParam(int idx)
		{
			cell.UpdateParam (idx);
		}

		/// <summary>
		/// 要素から該当するものを取得
		/// </summary>
		/// <returns>生成したプレハブ</returns>
		private StampCellBase InstantiateCell(BookType type)
		{
			// CoordinateSnapRankIn gets the snap cell, and every other BookType falls through to
			// the normal book cell.
			switch (type) {
                default: return Instantiate(bookItemCellPrefab);
                case BookType.CoordinateSnapRankIn: return Instantiate(coordinateSnapRankinCellPrefab);
			}
		}
	}
}
