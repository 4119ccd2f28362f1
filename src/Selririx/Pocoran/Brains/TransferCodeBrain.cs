/*
 * Holds the transfer code screen's PlayMaker FSM, fetched in Awake. IsIdle is true while the FSM's
 * active state is named "Idle".
 */
using UnityEngine;

using Selririx.Framework;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Controllers.Information;

namespace Selririx.Pocoran.Brains {
  public class TransferCodeBrain : SingletonMonoBehaviour<TransferCodeBrain> {

    private PlayMakerFSM fsm;

    public bool IsIdle {
      get {
        return fsm.ActiveStateName == "Idle"; 
      }
    }

    protected override void Awake() {
      base.Awake();
      fsm = GetComponent<PlayMakerFSM>();
    }


  }

}
