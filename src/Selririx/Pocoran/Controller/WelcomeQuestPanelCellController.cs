/*
 * Drives one welcome quest panel button. Refresh picks the clear image, the cover image and a
 * status badge from the quest's order and status. Clear and Try win over New, and New applies only
 * when the order equals newQuestOrder. The badge blinks for Try and New. The clear effect lifts
 * the cover off the panel, shakes it, drops it and then flips the badge. Init, SetQuest and
 * SetQuestNameAlpha return the cell, so setup calls can be chained.
 */
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Models;
using System;
using System.Collections;
using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace Selririx.Pocoran.Controller
{
    public class WelcomeQuestPanelCellController : UICommonButton
    {
        /// <summary> クエスト情報 </summary>
        public QuestModel info;
        /// <summary> クリア画像 </summary>
        public ImageSelector imgClear;
        /// <summary> カバー画像 </summary>
        public ImageSelector imgCover;
        /// <summary> ステタス </summary>
        public ImageSelector imgStatus;
        /// <summary> 挑戦中に点滅させるアニメ </summary>
        public Animation animNew;
        /// <summary> 点滅アニメ用 </summary>
        public AnimationClip clip;
        /// <summary> 新規表示にするクエストの順番 </summary>
        private int newQuestOrder;

        /// <summary>
        /// アニメを動かすか
        /// </summary>
        public bool PlayAnimation
        {
            // True starts the blink clip only when it is not already playing, so repeated sets do
            // not restart it.
            set
            {

                if ( value == true )
                {
                    if ( animNew.isPlaying == false )
                    {
                        animNew.Play( clip.name );
                    }
                }
                else
                {
                    // Stopping can leave the blink at a partial scale, so both the blinking object
                    // and the badge are set back to normal size.
                    animNew.Stop();
                    animNew.transform.localScale = Vector3.one;
                    imgStatus.transform.localScale = Vector3.one;
                }
            }
        }

        /// <summary>
        /// クエスト情報
        /// </summary>
        public void SetInfo( QuestModel info, int newQuestOrder )
        {
            this.info = info;
            // Stored before Refresh, which compares it with the quest's order.
            this.newQuestOrder = newQuestOrder;
            Refresh();
        }

        /// <summary>
        /// 更新
        /// </summary>
        public void Refresh()
        {
            // With no quest, nothing is changed.
            if ( info == null )
            {
                return;
            }
            // The order starts at 1 and the image index at 0, so order 1 selects image 0 for both
            // the clear and the cover image.
            imgClear.Set( info.order - 1, true );
            imgCover.Set( info.order - 1, true );
            imgCover.SetEnable( true );
            // Every state starts with the cover shown as the button's graphic, and only the Clear
            // branch changes that.
            btn.targetGraphic = imgCover.Image;
            imgStatus.SetEnable( true );

            // Stops any blink left over from an earlier state before a new status is chosen.
            PlayAnimation = false;

            if ( info.GetQuestStatus() == QuestModel.Status.Clear )
            {
                SetQuestStatus( QuestModel.Status.Clear );
                imgCover.SetEnable( false );
                // A cleared panel hides its cover and uses the clear image as the button's
                // graphic.
                btn.targetGraphic = imgClear.Image;
            }
            else if ( info.GetQuestStatus() == QuestModel.Status.Try )
            {
                SetQuestStatus( QuestModel.Status.Try );
            }
            else if ( info.order == newQuestOrder )
            {
                // For example, with newQuestOrder 3, the third panel shows New unless its quest is
                // already cleared or in progress.
                SetQuestStatus( QuestModel.Status.New );
            }
            else
            {
                SetQuestStatusNone();
            }
        }

        /// <summary>
        /// クリア演出を再生する
        /// </summary>
        public void PlayClearAnimation( Action onStartAction, Action onFinishedAction, Func<bool> onStartTarm )
        {
            // With no quest, no coroutine starts and neither callback runs.
            if ( info == null )
            {
                return;
            }
            // Badge image 1 is shown on the cover before the effect starts.
            imgCover.SetEnable( true );
            imgStatus.Set( 1, true );
            // The callbacks run inside the coroutine: onStartAction after the start condition is
            // met, and onFinishedAction at the end.
            StartCoroutine( InnerClearAnimation( onStartAction, onFinishedAction, onStartTarm ) );
        }

        /// <summary>
        /// クリア演出を再生するループ処理
        /// </summary>
        private System.Collections.IEnumerator InnerClearAnimation( Action onStartAction, Action onFinishedAction, Func<bool> onStartTarm )
        {
            // 開始タイミングを作るか
            if ( onStartTarm != null )
            {
                // With no condition given, the effect starts right away.
                yield return new WaitUntil( onStartTarm );
            }

            // 開始時の処理
            if ( onStartAction != null )
            {
                onStartAction();
            }

            yield return new WaitForSeconds( 0.5f );

            // カバーを外に移動
            imgCover.transform.SetParent( transform.parent.parent );
            imgCover.transform.SetAsLastSibling();
            // 角度を付けて引き上げる
            yield return imgCover.transform.DOLocalRotate( new Vector3( 0f, 0f, 15f ), 0.25f );

            yield return new WaitForSeconds( 0.3f );

            // 揺らす
            yield return imgCover.transform.DOShakeAnchorPos( 0.5f, 10f, 10, 90f, false ).WaitForCompletion();

            // 落下
            Vector2 p = imgCover.transform.anchoredPosition;
            // The fall and the twist below are not awaited; they run together, and the 1 second
            // wait after them covers the 1 second fall.
            imgCover.transform.DOAnchorPos( new Vector2( p.x, p.y - 1480f ), 1f ).WaitForCompletion();
            // 外側に捻る
            imgCover.transform.DOBlendableLocalRotateBy( new Vector3( 0f, 0f, 30f ), 0.5f );

            // ステータス画像変更
            yield return new WaitForSeconds( 1f );

            // The badge flips to Clear only after the cover has fallen away.
            yield return InnerSetQuestStatus( QuestModel.Status.Clear );

            // 終了時の処理
            yield return new WaitForSeconds( 0.25f );
            if ( onFinishedAction != null )
            {
                onFinishedAction();
            }
        }

        /// <summary>
        /// ステータス画像を変更する
        /// </summary>
        public void SetQuestStatus( QuestModel.Status status, bool animation = false )
        {
            imgStatus.SetEnable( true );
            if ( animation )
            {
                // With animation, the badge turns edge-on before its image changes. Without it,
                // the image and the blink change at once.
                StartCoroutine( InnerSetQuestStatus( status ) );
            }
            else
            {
                PlayAnimation = status == QuestModel.Status.Try || status == QuestModel.Status.New;
                // The status value itself is the badge image index.
                imgStatus.Set( ( int )status, true );
            }
        }

        /// <summary>
        /// ステータス画像の変更ループ
        /// </summary>
        private IEnumerator InnerSetQuestStatus( QuestModel.Status status )
        {
            imgStatus.SetEnable( true );
            // The blink is decided before the flip, so Try and New start blinking while the badge
            // turns.
            PlayAnimation = status == QuestModel.Status.Try || status == QuestModel.Status.New;

            // Turning 90 degrees on Y makes the badge edge-on, hiding the swap. Each half of the
            // turn takes 0.1 seconds.
            yield return imgStatus.transform.DOLocalRotate( new Vector3( 0f, 90f, 0f ), 0.1f ).WaitForCompletion();
            imgStatus.Set( ( int )status, true );
            yield return imgStatus.transform.DOLocalRotate( new Vector3( 0f, 0f, 0f ), 0.1f ).WaitForCompletion();
        }

        /// <summary>
        /// ステータス画像を非表示にする
        /// </summary>
        public void SetQuestStatusNone()
        {
            // The blink stops before the badge is hidden, so no scale is left over.
            PlayAnimation = false;
            imgStatus.SetEnable( false );
        }
    
        /// <summary>
        /// 押された時にこのクエストを渡す(続けて設定できるよう自分を返す)
        /// </summary>
        public WelcomeQuestPanelCellController Init( Action<QuestModel> onClicked )
        {
            this.SetAction( cell => {
                if ( onClicked != null )
                {
                    // The quest is read from the cell when it is clicked, so a later SetQuest
                    // changes what the callback receives.
                    onClicked( cell.info );
                }
            } );
            return this;
        }

        /// <summary>
        /// クエストを設定する
        /// </summary>
        public WelcomeQuestPanelCellController SetQuest( QuestModel quest )
        {
            // Keeps the newQuestOrder from the last SetInfo, so a cell that was never set uses 0.
            SetInfo( quest, newQuestOrder );
            return this;
        }

        /// <summary>
        /// まだ挑戦できないクエストは薄く表示する
        /// </summary>
        public WelcomeQuestPanelCellController SetQuestNameAlpha()
        {
            var group = GetOrAddComponent<CanvasGroup>( gameObject );
            // Open means Clear, Try, or the order equal to newQuestOrder. Any other quest, or no
            // quest, gets half alpha.
            bool isOpen = info != null && ( info.GetQuestStatus() == QuestModel.Status.Clear || info.GetQuestStatus() == QuestModel.Status.Try || info.order == newQuestOrder );
            group.alpha = isOpen ? 1f : 0.5f;
            return this;
        }

        /// <summary>
        /// delay 秒後に開く演出(小さい所から元の大きさへ)
        /// </summary>
        public void AnimationOpen( float delay )
        {
            transform.localScale = Vector3.zero;
            // Starts at scale zero and grows to full size over 0.3 seconds after the delay.
            // OutBack briefly overshoots full size before settling.
            transform.DOScale( Vector3.one, 0.3f ).SetDelay( delay ).SetEase( Ease.OutBack );
        }
    }
}
