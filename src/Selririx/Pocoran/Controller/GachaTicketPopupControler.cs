/*
 * Popup that lists the player's tickets under two tabs. Init keeps only tickets valid at the given
 * time and splits them into dated and indefinite lists. The all list holds the dated tickets
 * followed by the indefinite ones. SetInfos shows either the all list or the dated list in the
 * scroll view, or an empty placeholder, and the two button handlers switch between the tabs.
 */
using Selririx.Pocoran.Controllers.Common;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Controller
{
    public class GachaTicketPopupControler : BasePopup
    {
        


        [SerializeField]
        public ImageSelector imgButton;

        [SerializeField]
        public UICommonButton btnExpired;

        [SerializeField]
        public UICommonButton btnAll;

        [SerializeField]
        public GachaTicketPopupCellScrollController scroll;

        [SerializeField]
        public GameObject objEmpty;

        /// <summary>
        /// all is built from the other two lists, with dated tickets first. Init only adds to these
        /// lists and never clears them.
        /// </summary>
        List<OwnedTicket> all = new List<OwnedTicket>();
        List<OwnedTicket> expired = new List<OwnedTicket>();
        List<OwnedTicket> indifinite = new List<OwnedTicket>();

        public void Init(List<OwnedTicket> infos, DateTime now, Action onClosedAction)
        {
            for (int i = 0, l = infos.Count; i < l; i++)
            {
                var info = infos[i];

                // Tickets for which IsPeriod returns false at now are dropped. The rest go to
                // indifinite when they have no expiry and to expired otherwise.
                if (info.IsPeriod(now))
                {
                    if (info.Indifinite)
                    {
                        indifinite.Add(info);
                    }
                    else
                    {
                        expired.Add(info);
                    }
                }
            }

            all.AddRange(expired);
            all.AddRange(indifinite);

            // The popup opens on tab 0, which shows every kept ticket.
            this.SetInfos(0);

            this.SetAction(new Action[] { onClosedAction });
            this.SetCoverClickedAction(onClosedAction);
            this.Open();
        }

        private void SetInfos(int index)
        {
            // Index 0 selects the all list and any other index selects the dated list. The tab
            // image is switched to the same index.
            this.imgButton.Set(index, true);

            var targets = index == 0 ? this.all : this.expired;

            // An empty selection shows the placeholder and hides the scroll content rather than
            // initialising the scroll view.
            if (targets.Count > 0)
            {
                this.objEmpty.gameObject.SetActive(false);
                this.scroll.Scroll.content.gameObject.SetActive(true);
                this.scroll.Init(targets);
            }
            else
            {
                this.objEmpty.gameObject.SetActive(true);
                this.scroll.Scroll.content.gameObject.SetActive(false);
            }
        }

        void btnAll_Click(UICommonButton btn)
        {
            this.SetInfos(0);
        }

        void btnExpired_Click(UICommonButton btn)
        {
            this.SetInfos(1);
        }
    }
}
