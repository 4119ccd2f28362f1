/*
 * Shows one required material in a cell: its required and owned amounts for a given exchange
 * count, a colour that marks whether enough is owned, and its name wrapped into short lines. Init
 * stores the item and shows it for a count of 1; the confirm popup then calls SetCount again with
 * each new count.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Framework;

namespace Selririx.Pocoran.Controller
{
    public class GardenShopPopupMaterialCellController : UICommonButton
    {
        private const int MAX_WRAP_LINES = 3;
        /// <summary>
        /// Names longer than 10 characters get wrapped; each line holds at least 7 characters.
        /// </summary>
        private readonly int WRAP_ITEM_NAME_LENGTH = "０１２３４５６７８９".Length;
        private readonly int WRAP_ITEM_NAME_LINE = "０１２３４５６".Length;

        public RequiredItem item;

        public GameObject objBlank;
        public GameObject objNormal;

        public Text txtRequired;
        public TextColorSelector txtOwned;
        public Text txtName;
        public UIImageItem imgItem;

        public void Init(RequiredItem item)
        {
            this.item = item;
            this.SetCount(1);
        }

        public void SetCount(int count)
        {
            // A null item shows the blank cell instead of the normal one.
            if (item == null)
            {
                objNormal.gameObject.SetActive(false);
                objBlank.gameObject.SetActive(true);
                return;
            }
            objNormal.gameObject.SetActive(true);
            objBlank.gameObject.SetActive(false);

            // The required amount is the quantity per exchange times count; for example, 3 per
            // exchange at count 4 shows 12.
            this.txtRequired.text = "必要：" + (this.item.quantity * count).ToString("00");
            this.txtOwned.Target.text = "所持：" + this.item.GetItemCount().ToString("00");
            // Colour index 0 means enough is owned for this count and 1 means not enough.
            this.txtOwned.SetColor(this.item.IsBuyable(count) ? 0 : 1);

            // 文字列の置換
            string originName = this.item.GetName();
            string wrapName = string.Empty;
            if (!string.IsNullOrEmpty(originName) && WRAP_ITEM_NAME_LENGTH < originName.Length)
            {
                int i = 0;
                int cnt = 0;
                // The line length is a third of the name, rounded up, but at least 7; a
                // 12-character name splits into 7 + 5 characters, and a 25-character name into 9 +
                // 9 + 7.
                for (int rowLength = Math.Max((originName.Length + 3) / 3, WRAP_ITEM_NAME_LINE); i + rowLength < originName.Length && cnt < MAX_WRAP_LINES; i += rowLength, ++cnt)
                {
                    if (!string.IsNullOrEmpty(wrapName))
                    {
                        wrapName += "\n";
                    }
                    wrapName += originName.Substring(i, rowLength);
                }
                if (!string.IsNullOrEmpty(wrapName))
                {
                    wrapName += "\n";
                }
                // Whatever is left after the full lines becomes the last line.
                wrapName += originName.Substring(i);
            }
            else
            {
                wrapName = originName;
            }

            this.txtName.text = wrapName;
            this.imgItem.LoadDispFromItemMaster(this.item.itemId);
        }
    }
}
