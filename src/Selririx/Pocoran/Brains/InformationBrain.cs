/*
 * Sets up the information screen. The OnInit coroutine first makes sure the data managers are
 * ready. It then wires the header's back action and fills the container with 21 entries of three
 * types. Finally it selects the campaign type and puts the PlayMaker FSM into its idle state. Both
 * the header and the container receive IsIdle, a check that is true only while the FSM's active
 * state is named "Idle".
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using Selririx.Framework;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Controllers.Information;

namespace Selririx.Pocoran.Brains {

  public class InformationBrain : SingletonMonoBehaviour<InformationBrain> {

    private PlayMakerFSM fsm;

    public InformationContainer container;

    public CommonHeader header;

    public bool IsIdle() {
      return fsm.ActiveStateName == "Idle";
    }

    protected override void Awake() {
      base.Awake();
      fsm = GetComponent<PlayMakerFSM>();
    }

    IEnumerator OnInit() {

      // The managers are started without reload only when they are not ready yet. The coroutine
      // then polls once per frame until Support reports them ready, and refreshes them after that.
      if (!Support.CheckDataManagersInit()) {
        Support.Instance.InitDataManagers(false);
        while (!Support.CheckDataManagersInit()) yield return null;
        Support.RefreshDataManagers();
      }


      header.Init(() => {
        // The FSM is told about the back tap before the scene navigates back.
        fsm.SendEvent("TAP_BACK");
        SceneManager.Instance.Back();
      }, IsIdle);


      List<InformationButton.Data> datas = new List<InformationButton.Data>();
      for (int i = 0; i < 10; i++) {
        datas.Add(new InformationButton.Data("2015/01/01 00:0"+i, "キャンペーン情報"+i, false, InformationButton.Type.Campaign));
        datas.Add(new InformationButton.Data("2015/01/01 00:0"+i, "更新情報"+(i*10), false, InformationButton.Type.Update));
      }
      datas.Add(new InformationButton.Data("2015/01/01 00:00", "不具合", false, InformationButton.Type.Failure));

      container.SetInfo(datas, btn => {

      }, IsIdle);

      container.CurrentType = InformationButton.Type.Campaign;

      fsm.GoIdle();
    
    }

  }

}
