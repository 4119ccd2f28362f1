/*
 * Fills one row of the ticket list with a ticket's name, expiry text and icon.
 */
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using UnityEngine;
using UnityEngine.UI;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Controller
{
    public class GachaTicketPopupCellController : UIMonoBehaviour
    {
        [HideInInspector]
        public OwnedTicket info;

        [SerializeField]
        public Text txtName;

        [SerializeField]
        public Text txtPeriod;

        [SerializeField]
        public UIImageItem imgItem;

        public void SetInfo(OwnedTicket info)
        {
            this.info = info;

            this.txtName.text = info.Master.GetItemName();

            // 日付表示
            if (info.Indifinite)
            {
                txtPeriod.text = "期限：なし";
            }
            else
            {
                // A dated ticket must have an ExpiredAt value. Its date and time are printed in
                // Japanese year-month-day hour-minute form.
                txtPeriod.text = "期限：〜" + info.ExpiredAt.Value.ToString("yyyy年MM月dd日 HH時mm分");
            }
            
            this.imgItem.LoadDispFromItemMaster(info.Master);
        }

    }
}
