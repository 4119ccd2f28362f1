/*
 * Task object at the maze entrance. It reports the labyrinth availability type and shows a popup
 * or a weekday notice when checks fail. On task start it shows a message, and closing that message
 * starts the run. At that point the maze is marked as playing, the player is teleported in, the
 * start sound and alert play, the restart control is enabled, and the task is reported as
 * accomplished at once.
 */
using UnityEngine;
using UniRx;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Controllers.Quest
{
    public class LabyrinthStart : TaskObjectBaseController
    {
        // TapMessageViewerのインデックス一覧
        public enum TapMessengeKind
        {
            /// <summary>
            /// The values are indices passed to SetMessageIdx, so they must match the order of the
            /// messages in the viewer.
            /// </summary>
            InvalidWeekday = 0,
            Restartable = 1,
            LabyrinthClear = 2,
        }

        [SerializeField]
        private TapMessageViewer tapMessenger;
        public TapMessageViewer TapMessenger { get { return tapMessenger; } }

        [SerializeField]
        private Teleporter startTeleporter;
        public Teleporter StartTeleporter { get { return startTeleporter; } }

        [SerializeField]
        private SoundManager startSound;
        [SerializeField]
        private LabyrinthRestart labyrinthRestart;

        [SerializeField]
        private string startMessenge = "☆迷路スタート★";

        public override bool RequiredStart
        {
            get { return false; }
        }

        public override bool Cancellation
        {
            get { return false; }
        }

        public override void OnAvailabilityStatus(AvailabilityStatusResponse status)
        {
            // A failed check shows the general availability popup. When the checks pass but the
            // date is not allowed, the weekday notice shows instead; otherwise nothing is shown
            // here.
            if (!status.IsAllCheckSuccess)
            {
                PopupManager.Instance.CreateTaskAvailabilityPopup(status, null);
            }
            else if (!status.isAvailableDate)
            {
                // 指定日以外での注意表示
                var idx = (int)TapMessengeKind.InvalidWeekday;
                tapMessenger.Open(null).SetMessageIdx(idx);
            }
        }

        public override TaskAvailabilityType AvailabilityType
        {
            get { return TaskAvailabilityType.Labyrinth; }
        }

        public override void OnTaskStart()
        {
            IsParticipating = true;

            // スタートメッセージの消えた先で
            // teleporterスタート
            var idx = (int)TapMessengeKind.Restartable;
            tapMessenger.Open(null)
                .SetMessageIdx(idx)
                .OnClose(() =>
                {
                    // 迷路スタートを地下と共有
                    Labyrinth.Status = LabyrinthStatus.Playing;

                    startTeleporter.Fly(null);
                    startSound.Play();
                    OutingMessenger.Alert(startMessenge, null);

                    // The restart control is optional and is activated only after play begins.
                    if (labyrinthRestart != null) labyrinthRestart.Activate();

                    // ここに初めて入った時点でクリアフラグ立てる
                    FinishNotify(true, "accomplished");
                });
        }

        public override void OnTaskEnd()
        {
            IsParticipating = false;
        }
    }
}
