/*
 * Sets up and opens the welcome quest detail popup. The title image comes from Resources by quest
 * number, the detail view is given the quest and a check that reads the popup's IsIdel, and all
 * three popup actions and a cover click run the close callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Controller
{
    public class WelcomeQuestDetailPopupController : BasePopup
    {
        /// <summary> タイトル画像のパス </summary>
        public const string imgTitlePath = "Sprite/QuestDetailMenu";
        /// <summary> タイトル画像 </summary>
        public Image imgTitle;
        /// <summary> 詳細 </summary>
        public QuestPopupDetailController imgDetail;

        /// <summary>
        /// セットアップ
        /// </summary>
        public void SetInfo( QuestModel info, Action onClosedAction )
        {
            // The quest number is appended to the file name; for example, quest 2 loads
            // "Sprite/QuestDetailMenu/welcome_detail_menu2".
            imgTitle.sprite = Resources.Load<Sprite>( "Sprite/QuestDetailMenu/welcome_detail_menu" + info.GetQuestNumber() );
            imgDetail.Init( info, () => {
                // IsIdel is read at the moment the detail view calls the function, not when Init
                // runs.
                return IsIdel;
            } );

            SetAction( new System.Action[] {
                onClosedAction,
                onClosedAction,
                onClosedAction
            } );

            SetCoverClickedAction( onClosedAction );

            Open();
        }
    }
}
