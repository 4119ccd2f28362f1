/*
 * Singleton behaviour that looks up its PlayMakerFSM in Awake and reports whether that FSM's
 * active state is "Idle".
 */
using DG.Tweening;
using DG.Tweening.Core.Enums;

using ExitGames.Client.Photon;

using Selririx.Framework;
using Selririx.Pocoran;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;

using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
namespace Selririx.Pocoran.Brains {
    public class ComodityItemBrain : SingletonMonoBehaviour<ComodityItemBrain> {
        PlayMakerFSM fsm;
        public ComodityItemBrain() { }
        /// <summary>
        /// Reads fsm, which is only set once Awake has run.
        /// </summary>
        public bool IsIdle { get { return fsm.ActiveStateName == "Idle"; } }

        protected override void Awake() {
            base.Awake();
            // The FSM must be on the same GameObject, since GetComponent looks only there.
            fsm = GetComponent<PlayMakerFSM>();
        }
    }
}
