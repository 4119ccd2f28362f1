/*
 * Binds a list of owned tickets to recycled cells of a minimal scroll view. Init sets the item
 * count and refreshes, and OnMove fills or hides each cell by index.
 */
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using System;
using System.Collections.Generic;

namespace Selririx.Pocoran.Controller
{
    public class GachaTicketPopupCellScrollController : MinimumScroll<GachaTicketPopupCellController>
    {
        

        private List<OwnedTicket> infos;

        public void Init(List<OwnedTicket> infos)
        {
            this.infos = infos;

            // ItemCount is set before Refresh so the scroll view knows how many rows to lay out.
            this.ItemCount = infos.Count;
            this.Refresh();
        }

        protected override void OnCreateCell(GachaTicketPopupCellController cell)
        {
        }

        protected override void OnMove(GachaTicketPopupCellController cell, int index)
        {
            // Indexes outside the list, or calls before Init, hide the cell instead of filling it.
            if (this.infos != null && index >= 0 && index < this.infos.Count)
            {
                cell.SetInfo(this.infos[index]);
                cell.gameObject.SetActive(true);
            }
            else
            {
                cell.gameObject.SetActive(false);
            }
        }

    }
}
