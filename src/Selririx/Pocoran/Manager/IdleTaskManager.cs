/*
 * Runs queued actions one after another whenever a PlayMaker state machine is idle. Callers add
 * tasks through the static AddAction, which keeps the shared queue ordered by priority. A
 * 0.1-second poll started in Awake checks that Init has supplied an idle FSM and that work is
 * waiting, then drains the whole queue in a coroutine, waiting on each task's finish condition
 * before starting the next, with the start and finish callbacks around the batch.
 */
using System.Collections;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Utils;
using HutongGames.PlayMaker;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran.Manager
{
    public class IdleTaskManager : SingletonMonoBehaviour<IdleTaskManager>
    {
        public enum Priority
        {
            Lowest,
            LikeLevelRankup,
            ApiResponseMessage,
            StartUp,
            Story,
            LevelUp,
            Momentary,
            GetItem
        }

        /// <summary>
        /// Static, so tasks can be queued before any instance exists or Init has run.
        /// </summary>
        private static readonly Queue<Task> queue = new Queue<Task>();

        private PlayMakerFSM fsm;
        private System.Action onStartAction;
        private System.Action onFinishedAction;

        /// <summary>
        /// True from Execute until the queue is drained, so the poll cannot start a second drain.
        /// </summary>
        private bool status = false;

        private void Awake()
        {
            Observable.Interval(System.TimeSpan.FromSeconds(0.1f))
                .Where(_ => StatusCheck())
                .Subscribe(_ => Execute());
        }

        public static void AddAction(System.Action action, System.Func<bool> onFinishedTerm, Priority priority)
        {
            AddAction(action, onFinishedTerm, (int) priority);
        }

        /// <summary>
        /// A running task has already been dequeued, so this can be true while work is still in
        /// progress.
        /// </summary>
        public static bool IsEmpty()
        {
            return queue.Count == 0;
        }

        public static void AddAction(System.Action action, System.Func<bool> onFinishedTerm = null, int priority = 0) {
            queue.Enqueue(new Task(action, onFinishedTerm, priority));

            if (queue.Count > 1) {
                var sortList = new List<Task>();
                while (queue.Count > 0) {
                    sortList.Add(queue.Dequeue());
                }

                // Higher priority goes first: adding priorities 0, 7 and 3 leaves the order 7, 3,
                // 0. List.Sort is not stable, so tasks with equal priority may not keep the order
                // they were added in.
                sortList.Sort((Task x, Task y) => y.priority - x.priority);

                foreach (var e in sortList) {
                    queue.Enqueue(e);
                }
            }
        }

        public void Init(PlayMakerFSM fsm, System.Action onStartAction, System.Action onFinishedAction)
        {
            this.fsm = fsm;
            this.onStartAction = onStartAction;
            this.onFinishedAction = onFinishedAction;
        }

        public PlayMakerFSM GetFsm()
        {
            return fsm;
        }


        private bool StatusCheck()
        {
            // The FSM is checked only before a drain starts, not between tasks.
            return !status && fsm != null && fsm.IsIdle() && queue.Count > 0;
        }

        private void Execute()
        {
            status = true;
            if (onStartAction != null) {
                onStartAction();
            }

            StartCoroutine(InnerExecute());
        }

        private IEnumerator InnerExecute()
        {
            // Count is read again on each pass, so tasks added during a drain run in the same
            // batch.
            while (queue.Count > 0) {
                var task = queue.Dequeue();
                yield return task.Execute();
            }

            if (onFinishedAction != null) {
                onFinishedAction();
            }

            status = false;
        }

        private class Task
        {
            public System.Action action;
            public System.Func<bool> onFinishedTerm;
            public int priority;

            public Task(System.Action action, System.Func<bool> onFinishedTerm, int priority)
            {
                this.action = action;
                this.onFinishedTerm = onFinishedTerm;
                this.priority = priority;
            }

            public IEnumerator Execute()
            {
                if (action != null) {
                    action();
                }

                if (onFinishedTerm != null) {
                    // Without a finish condition the task counts as done as soon as its action
                    // returns.
                    yield return new WaitUntil(onFinishedTerm);
                }
            }
        }
    }
}
