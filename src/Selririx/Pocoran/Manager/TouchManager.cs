using Selririx.Framework;
using UnityEngine;

namespace Selririx.Pocoran.Manager {
    /// <summary>
    /// TouchManager.
    /// </summary>
    public class TouchManager : SingletonMonoBehaviour<TouchManager> {
        /// <summary>
        /// @breif 状態
        /// </summary>
        public enum State {
            /// <summary>
            /// Member names are sent as PlayMaker FSM event names through ToString, so renaming one
            /// changes the event that is sent.
            /// </summary>
            ENABLE,
            WAIT,
            DISABLE,
        }

        /// <summary>
        /// fsm.
        /// </summary>
        public PlayMakerFSM fsm;

        /// <summary>
        /// @brief 状態変更.
        /// </summary>
        /// <param name="state">State.</param>
        public void SetState(State state) {
            // With no FSM assigned, state changes are silently dropped.
            if (fsm != null) {
                fsm.SendEvent(state.ToString());
            }
        }

        /// <summary>
        /// @brief 使用でない状態にする.
        /// </summary>
        public void SendWait() {
            SetState(State.WAIT);
        }

        /// <summary>
        /// @brief 入力システムを無効化する.
        /// </summary>
        public void SendDisable() {
            SetState(State.DISABLE);
        }

        /// <summary>
        /// @brief 入力システムを有効化する.
        /// </summary>
        public void SendEnable() {
            SetState(State.ENABLE);
        }
    }
}
