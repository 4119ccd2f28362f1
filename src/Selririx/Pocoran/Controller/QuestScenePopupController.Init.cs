/*
 * Startup routine of the quest popup. It wires the back button, tabs, scroll anchor, banners and
 * close check to the state machine's idle and busy states, then waits for OnInitialize to fill the
 * quests. Next it creates one cell per quest in either the normal or the event container. The
 * empty-event notice shows when no quest is an event cell, the first tab is selected, and the
 * machine goes idle.
 */
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Controller
{
    public partial class QuestScenePopupController
    {
        /// <summary>
        /// FSM の開始状態. ボタンとタブを設定し、クエスト一覧を読み込んでセルを並べる
        /// </summary>
        private IEnumerator OnInit()
        {
            fsm = GetComponent<PlayMakerFSM>();
            cover = PopupCover.Instance;
            listCell = new List<QuestCellController>();

            btnBack.SetAction( OnClickedBackButton, fsm.IsIdle );
            for( int i = 0; i < tabs.Count; ++i ) {
                tabs[ i ].SetAction( OnTabChanged, fsm.IsIdle );
            }
            multiScroll.SetAnchorPointChangedAction( SelectTab );
            banners.SetAction( fsm.GoBusy, fsm.GoIdle, fsm.IsIdle );
            // OnClose runs on each frame where OnCloseTarm holds, until this object is destroyed.
            this.UpdateAsObservable().Where( OnCloseTarm ).Subscribe( OnClose ).AddTo( this );
            actionBackButton = PushBackButton;
            funcBackTerm = fsm.IsIdle;

            // The cells are built only after this finishes, because the loop below reads quests.
            yield return StartCoroutine( OnInitialize() );

            // 通常のクエストとイベントのクエストをそれぞれのコンテナに並べる
            bool hasEvent = false;
            for( int i = 0; i < quests.Count; ++i ) {
                QuestCellController cell = Instantiate( cellPrefab );
                cell.transform.SetParent( quests[ i ].IsEventPageCell ? eventContainer : normalContainer, false );
                cell.Init( quests[ i ] );
                cell.SetAction( OnClickedCell, fsm.IsIdle );
                listCell.Add( cell );
                hasEvent |= quests[ i ].IsEventPageCell;
            }
            objEmptyEvent.SetActive( !hasEvent );
            SelectTab( 0 );
            fsm.GoIdle();
        }

        /// <summary>
        /// セルを押したらクエストの詳細を出す
        /// </summary>
        private void OnClickedCell( QuestCellController cell )
        {
            // Going busy blocks further clicks, since the buttons here check IsIdle; GoIdle is
            // passed as the detail's completion callback.
            fsm.GoBusy();
            QuestManager.Instance.ShowDetail( cell.info, fsm.GoIdle );
        }
    }
}
