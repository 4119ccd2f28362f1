/*
 * Holds only the PlayMaker state machine found on its object in Awake, and reports idle when that
 * machine's active state is named "Idle".
 */
namespace Selririx.Pocoran.Brains {
	using Selririx.Framework; 
	using Selririx.Pocoran.Controller;
	using Selririx.Pocoran.Managers;
	using Selririx.Pocoran.Models;
	using Selririx.Pocoran.Utils;
	using UnityEngine;
	using UnityEngine.UI;


    public class InteriorPutBrain : SingletonMonoBehaviour<InteriorPutBrain> 
	{
		PlayMakerFSM fsm;

        public bool IsIdle { get { return this.fsm.ActiveStateName == "Idle"; } }

		protected override void Awake() {
			base.Awake();
			this.fsm = GetComponent<PlayMakerFSM>();
		}
	}
}
