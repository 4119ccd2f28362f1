/*
 * Lets a player inside the maze return to the start. Once activated, it listens for clicks on its
 * own object. When the maze is in play, it asks for confirmation and teleports the player back;
 * otherwise it shows the clear notice through the start object's message viewer.
 */
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Managers;

namespace Selririx.Pocoran.Controllers.Quest
{
    public class LabyrinthRestart : CustomMonoBehaviour
    {
        [SerializeField]
        private LabyrinthStart labyrinthStart;

        [SerializeField]
        private string restartMessage = "スタートに戻りますか？";

        // TapColliderBasicでのタップ処理が動かなかったので独自処理
        public void Activate()
        {
            // タップ処理(押下もここで受ける. 親のスタートに押下を取られるとクリックが来ない)
            this.GetOrAddComponent<ObservablePointerDownTrigger>(gameObject);
            this.GetOrAddComponent<ObservablePointerClickTrigger>(gameObject)
                .OnPointerClickAsObservable()
                .SubscribeWithState(this, (_ev, _this) =>
                {
                    _this.OnRestart();
                });
        }

        private void OnRestart()
        {
            // Status reads through the Labyrinth singleton, so this check can create the maze
            // object if none exists yet.
            if (Labyrinth.Status == LabyrinthStatus.Playing)
            {
                // 突入中ならスタートに戻す

                var cancelInfo = new BasicPopup.ButtonInfo(BasicPopup.ButtonType.CANCEL, () => { }, true);
                var okInfo =
                    new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK, () => { labyrinthStart.StartTeleporter.Fly(null); }, true);
                PopupManager.Instance.CreateBasicPopup(restartMessage, cancelInfo.onClickedAction, cancelInfo, okInfo).AdjustCloseButtonPosition();
            }
            else
            {
                // 注意メッセージ表示
                var idx = (int) LabyrinthStart.TapMessengeKind.LabyrinthClear;
                // The enum value is an index into the start object's message list.
                labyrinthStart.TapMessenger.Open(null).SetMessageIdx(idx);
            }
        }
    }
}
