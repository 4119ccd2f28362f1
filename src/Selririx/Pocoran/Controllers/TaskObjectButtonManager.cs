/*
 * Turns clicks on the start and join buttons into one bool stream: false for start, true for join.
 * Subscribers use it to know which way to take part in a task.
 */
using System;
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using UniRx;

namespace Selririx.Pocoran.Controllers
{
    /// <summary>
    /// タスクを「始める」「参加する」のボタン. どちらが押されたかを知らせる(参加なら true)
    /// </summary>
    public class TaskObjectButtonManager : SingletonMonoBehaviour<TaskObjectButtonManager>
    {
        public UICommonButton startButton;
        public UICommonButton joinButton;

        /// <summary>
        /// Exposed only as IObservable through the property below, so that only the two buttons
        /// push values.
        /// </summary>
        private readonly Subject<bool> onSelectTaskObjectTypeButton = new Subject<bool>();

        public IObservable<bool> OnSelectTaskObjectTypeButtonAsObservable
        {
            get { return onSelectTaskObjectTypeButton; }
        }

        /// <summary>
        /// Subscriptions are made in Start and disposed with this object. A button left unassigned
        /// simply never sends its value.
        /// </summary>
        private void Start()
        {
            if (startButton != null)
            {
                startButton.OnClickedAsObservable.Subscribe(_ => onSelectTaskObjectTypeButton.OnNext(false)).AddTo(this);
            }
            if (joinButton != null)
            {
                joinButton.OnClickedAsObservable.Subscribe(_ => onSelectTaskObjectTypeButton.OnNext(true)).AddTo(this);
            }
        }
    }
}
