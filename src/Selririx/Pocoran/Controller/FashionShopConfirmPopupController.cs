/*
 * Builds one cell per chosen item and shows the summed diamond price. A cell's delete removes its
 * item from the list and recomputes the total. The positive callback receives that same list after
 * any deletions, and the negative callback serves as cancel, close and cover click.
 */
using System;
using System.Collections.Generic;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Models;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
    /// <summary>
    /// 選んだ服の購入確認ポップアップ
    /// </summary>
    public class FashionShopConfirmPopupController : BasePopup
    {
        public FashionShopConfirmPopupCellController cellPrefab;
        public Transform cellContainer;
        public Text txtTotalDiamond;

        private List<FashionItem> items;

        public void Init(List<FashionItem> items, Action<List<FashionItem>> positive, Action negative)
        {
            // The caller's list is kept, not copied, so deleting a cell also removes the item from
            // the caller's list.
            this.items = items;

            foreach (var item in items)
            {
                var cell = Instantiate(cellPrefab, cellContainer);
                // The last argument always returns true for every cell.
                cell.Init(item, OnDelete, () => true);
            }
            UpdateTotalDiamond();

            this.SetAction(() => positive(this.items), negative, negative);
            this.SetCoverClickedAction(negative);

            Open();
        }

        private void OnDelete(FashionItem item)
        {
            items.Remove(item);
            UpdateTotalDiamond();
        }

        private void UpdateTotalDiamond()
        {
            // Summed in a long. Example: items costing 100 and 250 show "350", and after deleting
            // the first one, "250".
            long total = 0L;
            foreach (var item in items)
            {
                total += item.GetDiamond();
            }
            txtTotalDiamond.text = total.ToString();
        }
    }
}
