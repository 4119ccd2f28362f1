/*
 * Exposes whether the PlayMakerFSM on the same GameObject is in its state named "Idle", with the
 * FSM looked up once in Awake.
 */
using Selririx.Framework;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Brains
{
    public class BankBookBrain : SingletonMonoBehaviour<BankBookBrain>
    {
        private PlayMakerFSM fsm;

        public bool IsIdle
        {
            get
            {
                return fsm.ActiveStateName == "Idle";
            }
        }

        protected override void Awake()
        {
            base.Awake();
            fsm = GetComponent<PlayMakerFSM>();
        }
    }
}
