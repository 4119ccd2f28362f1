/*
 * Fills the welcome quest explanation popup with one cell per quest whose number is above zero,
 * then opens it. Both popup button actions and a click on the cover run the same close callback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Controller
{
    public class WelcomeQuestAboutPopupController : BasePopup
    {
        /// <summary> セル </summary>
        public WelcomeQuestAboutCellController cellPrefab;
        /// <summary> コンテナ </summary>
        public RectTransform container;

        /// <summary>
        /// セットアップ
        /// </summary>
        public void SetInfo( List<QuestModel> infos, Action onClosedAction )
        {
            foreach( QuestModel info in infos ) {
                // A quest number of zero or less gets no cell.
                if( info.GetQuestNumber() > 0 ) {
                    WelcomeQuestAboutCellController clone = Instantiate( cellPrefab );
                    clone.transform.SetParent( container );
                    // Resets the scale after SetParent, which keeps the world scale by default.
                    clone.transform.localScale = Vector2.one;
                    clone.SetInfo( info );
                }
            }

            SetCoverClickedAction( onClosedAction );

            // Both button slots close the popup the same way.
            SetAction( new System.Action[] {
            onClosedAction,
            onClosedAction
        } );

            // Open runs after the cells and actions are set, so the popup appears already filled.
            Open();
        }
    }
}
