/*
 * Runs the quest list popup. A PlayMakerFSM drives its states, and the back button, the closing
 * step and the load failure path all send events to that FSM. Init stores the close callback and
 * fills the banner strip from the current time, and OnInitialize loads the quest list before the
 * screen continues. Closing runs the callback, then Dispose, then Destroy; Dispose raises
 * callDispose so that OnDisable, which fires during the destroy, releases the cached images of
 * cells, tabs, the cover and the back button.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Models;
using UniRx;
using Selririx.Pocoran.Managers;
using Selririx.Framework;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Controller
{
    [RequireComponent(typeof(PlayMakerFSM))]
    public partial class QuestScenePopupController : SingletonMonoBehaviour<QuestScenePopupController>
    {

        /// <summary>
        /// The FSM that receives "TAP_BACK" and Negative. The RequireComponent attribute makes sure
        /// the object has one.
        /// </summary>
        private PlayMakerFSM fsm;
        /// <summary> クエスト表示のセルプレハブ </summary>
        public QuestCellController cellPrefab;
        /// <summary> タブ一覧 </summary>
        public List<UISwitchButton> tabs;
        /// <summary> 縦スクロール根幹 </summary>
        public MultiPageScrollView multiScroll;
        /// <summary> ノーマルコンテナ </summary>
        public RectTransform normalContainer;
        /// <summary> イベントコンテナ </summary>
        public RectTransform eventContainer;
        /// <summary> 準備中メッセージ </summary>
        public GameObject objEmptyEvent;
        /// <summary> バナー </summary>
        public BannerGroupController banners;
        /// <summary> 戻るボタン </summary>
        public UICommonButton btnBack;
        /// <summary> キャンバスグループ </summary>
        public CanvasGroup canvasGroup;

        /// <summary> 閉じたときの処理 </summary>
        private Action onClosedAction;
        /// <summary> 保持しているクエストのリスト </summary>
        private List<QuestModel> quests;
        /// <summary> カバー </summary>
        private PopupCover cover;

        /// <summary> セルの一覧 </summary>
        private List<QuestCellController> listCell;
        /// <summary> 戻るボタンの処理 </summary>
        private Action actionBackButton;
        /// <summary> 戻るボタンの受付条件 </summary>
        private Func<bool> funcBackTerm;
        /// <summary> 破棄処理を行ったかどうか </summary>
        protected bool callDispose;

        /// <summary>
        /// 戻るボタンを押す
        /// </summary>
        private void PushBackButton()
        {
            // The back press is not handled here; it becomes an FSM event, so the FSM's current
            // state decides whether and how the screen closes.
            fsm.SendEvent( "TAP_BACK" );
        }

        /// <summary>
        /// Banners are hidden first and shown again only when the time lookup succeeds and at least
        /// one banner applies to the quest placement for this user. A failed lookup leaves them
        /// hidden.
        /// </summary>
        public void Init( Action onClosedAction )
        {
			this.onClosedAction = onClosedAction;
			
			// バナーを隠す
			banners.Hide();
			// バナーの更新
			DateTimeManager.Instance.GetTime( ( now ) => {
			    UserStatus userStatus = UserDataManager.Instance.GetStatus();
			    List<BannerModel> banner_infos = ServerMasterManager.Instance.GetBanners( now, BannerModel.Placement.quest, userStatus );
			    // バナー情報の取得
			    if( banner_infos.Count > 0 ) {
			        // 情報数があれば表示
			        banners.SetInfos( banner_infos, false );
			        banners.Show();
			    }
			}, ( error ) => {
			    // エラーは出るが、落とさない
			}, null, null );
        }

        /// <summary>
        /// Meant to be run as a coroutine. It ends only after the success callback has filled
        /// this.quests.
        /// </summary>
        private System.Collections.IEnumerator OnInitialize()
        {

            // QuestModelクエスト一覧ロードできるかどうか
            // 引数: お知らせ一覧ロード成功、失敗の場合に呼ばれるコールバック
            API.GetQuests( delegate ( QuestModel[] quests ) {
                // The full list, beginner quests included, goes to QuestModel.SetQuests, while
                // this screen keeps only the quests whose IsBeginnerQuest is false.
                List<QuestModel> list = ListExtensions.ToList<QuestModel>( quests );
                QuestModel.SetQuests( list );
                this.quests = list.FindAll( delegate ( QuestModel data ) { return ( data.IsBeginnerQuest == false ); } );
            }, delegate ( Exception error ) {
                Debug.LogError( error );
                // On failure the cover is hidden and the FSM takes its negative transition.
                cover.Hide( base.name );
                fsm.Negative();
            } );

            yield return new WaitUntil( delegate () { return ( this.quests != null ); } );

        }

        /// <summary>
        /// 毎フレームの処理
        /// </summary>
        void Update()
        {
            // The handler and its condition are cleared once CheckBackButton reports true, so one
            // press is handled only once.
            if( CommonHeader.CheckBackButton( actionBackButton, funcBackTerm ) ) {
                actionBackButton = null;
                funcBackTerm = null;
            }
        }

        /// <summary>
        /// クエスト画面を閉じる
        /// </summary>
        private void OnClose()
        {
            if( onClosedAction != null ) {
                onClosedAction();
            }
            // Dispose must run before Destroy, because OnDisable during the destroy only releases
            // images after callDispose is set.
            Dispose();
            UnityEngine.Object.Destroy( gameObject );
        }

        private void SelectTab( int index )
        {
            for( int i = 0; i < tabs.Count; ++i ) {
                // Exactly the tab at index is selected. An index of -1 deselects every tab.
                tabs[ i ].IsSelect = ( index == i );
            }
        }

        /// <summary>
        /// 破棄イベント関数
        /// </summary>
        void OnDestroy()
        {
            if( cover != null ) {
                // Sets the cover's blur target back to UI when this screen is destroyed.
                cover.blurTarget = BlurManager.State.UI;
            }
        }

        /// <summary>
        /// クエスト画面の破棄処理
        /// </summary>
        private void Dispose()
        {
            for( int i = 0; i < listCell.Count; ++i ) {
                listCell[ i ].Dispose();
            }

            for( int i = 0; i < tabs.Count; ++i ) {
                tabs[ i ].Dispose();
            }

            btnBack.Dispose();

            // Read by OnDisable, so deactivating the screen without closing it keeps its images.
            callDispose = true;
        }

        /// <summary>
        /// 画像キャッシュの解放処理
        /// </summary>
        private void ReleaseImages()
        {
            for( int i = 0; i < listCell.Count; ++i ) {
                listCell[ i ].ReleaseImages();
            }

            for( int i = 0; i < tabs.Count; ++i ) {
                tabs[ i ].ReleaseImages();
            }

            if( cover != null && cover.coverView != null ) {
                cover.coverView.sprite = null;
            }

            btnBack.ReleaseImages();
        }

        /// <summary>
        /// 非アクティブのとき
        /// </summary>
        void OnDisable()
        {
            if( callDispose ) {
                ReleaseImages();
            }
        }

        #region Listener

        /// <summary>
        /// タブ切り替えのイベント関数
        /// </summary>
        private void OnTabChanged( UISwitchButton a )
        {
            // The tab's position in the list serves as the scroll page index, so tabs must be in
            // the same order as the pages of multiScroll.
            int index = tabs.IndexOf( a );
            multiScroll.MoveToAnchorPoint( index );
            SelectTab( index );
        }

        /// <summary>
        /// 戻るボタンクリック関数
        /// </summary>
        private void OnClickedBackButton( UICommonButton btn )
        {
            PushBackButton();
        }

        /// <summary>
        /// クエスト画面を閉じる条件
        /// </summary>
        private bool OnCloseTarm( Unit a )
        {
            // Returns true while the FSM is not idle.
            return !fsm.IsIdle();
        }

        /// <summary>
        /// クエスト画面を閉じた瞬間の処理
        /// </summary>
        private void OnClose( Unit a )
        {
            // Stops the banner scroll's movement and sets its content back to the start position.
            banners.wrapedScroll.scrollRect.velocity = UnityEngine.Vector2.zero;
            banners.wrapedScroll.scrollRect.content.anchoredPosition = UnityEngine.Vector2.zero;
        }

        #endregion
    }
}
