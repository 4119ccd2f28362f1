/*
 * Runs the tutorial step where the player picks a preset avatar. EndOfInitialize waits for master
 * and binds each of its datas to a manekin. Entry 0 goes to the player, and each later entry i
 * goes to others[i-1]. Each manekin is initialized with that entry's outfit, and the whole map is
 * handed to manekinGroupController. EndOfReady plays the navi messages until they are complete.
 * The choice button loads AvatarSelectFree with the centered manekin's outfit data. The free
 * button creates a user from the player manekin's outfit and then loads Preload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Brains;

namespace Selririx.Pocoran.Brain {
  public class AvatarSelectSimpleBrain : BaseBrain<AvatarSelectSimpleBrain> {
    public UICommonButton btnChoice;
    public UICommonButton btnFree;

    public TutorialManekinGroupController manekinGroupController;
    public MessagePanelController messagePanel;

    public TutorialUserCreatePanelController createPanel;

    public TutorialManekinObject master;
    public NaviMessageObject messages;

    /// <summary>
    /// Keys are indexes into master.datas, so the index of a centered manekin can be looked up in
    /// datas.
    /// </summary>
    private Dictionary<int, ManekinController> manekins = new Dictionary<int, ManekinController>();

    #region Unity methods

    private void Start() {
      SingletonMonoBehaviour<CameraMoveManager>.Instance.stopCameraMove = true;
      btnChoice.SetAction(btnChoice_OnClick);
      // Reads manekins[0], the player manekin stored in EndOfInitialize, so this click relies on
      // initialization having finished.
      btnFree.SetAction(_ => createPanel.Create(manekins[0].TextureController.outfit, btn_OnClickFree, OnError));
    }

    #endregion

    #region Brain methods

    protected override IEnumerator EndOfInitialize() {

      ManekinTextureCache.Instance.DestroyTutorial();

      // master is an inspector reference, and this waits frame by frame until it is set.
      yield return new WaitUntil(() => master != null);

      for (int i = 0; i < master.datas.Count; i++) {
        var index = i;
        var data = master.datas[index];
        // For example, three datas map to the player, others[0] and others[1], so others must hold
        // at least datas.Count - 1 manekins.
        if (index == 0) {
          manekins[index] = ApplicationMonoBehaviour<ManekinManager>.Instance.player;
          manekins[index].TextureController.InitTutorialManekin(
            data.outfit,
            data.defaultOutfit,
            data.binary
          );
        } else {
          manekins[index] = ApplicationMonoBehaviour<ManekinManager>.Instance.others[index - 1];
          manekins[index].TextureController.InitTutorialManekin(
            data.outfit,
            data.defaultOutfit,
            data.binary
          );
        }
        // Yielding once per entry spreads the texture initialization over several frames.
        yield return null;
      }

      // The loop has already stored one entry per data item, so this condition holds on its first
      // check.
      yield return new WaitUntil(() => manekins.Count >= master.datas.Count);
      manekinGroupController.SetInfos(master, manekins);
      yield return null;
    }

    protected override IEnumerator EndOfReady() {

      // メッセージ
      if (!messages.IsComplete()) {
        // There is no success callback, and completion is polled through IsComplete. A failure
        // goes to OnError.
        messages.Show(success: null, failure: OnError);
        yield return new WaitUntil(() => messages.IsComplete());
      }

      yield return null;
    }

    private void OnIdle() {
      if (!messagePanel.IsComplete()) {
        messagePanel.gameObject.SetActive(true);
        messagePanel.GoNext();
      }
    }
		/// <summary>
		/// Any error returns to the Title scene with an empty argument dictionary.
		/// </summary>
		protected override void OnError(Exception error) {
			ApplicationMonoBehaviour<SceneManager>.Instance.Load(
				SceneManager.SceneName.Title, new Dictionary<string, object>());
		}

    #endregion

    #region オリジナルコントロールイベント

    private void btnChoice_OnClick(UICommonButton btn) {
      // Going busy stops further input while the load starts. If no manekin is centered, the state
      // goes back to idle so the button works again.
      fsm.GoBusy();

      var args = new Dictionary<string, object>();
      var selectedManekin = manekinGroupController.centerManekin;
      if (selectedManekin != null) {
        var selected = master.datas[selectedManekin.index];
        args["outfit"] = selected.outfit;
        args["defaultOutfit"] = selected.defaultOutfit;
        args["binary"] = selected.binary;
        ApplicationMonoBehaviour<SceneManager>.Instance.Load(
          SceneManager.SceneName.AvatarSelectFree, args);
      } else {
        fsm.GoIdle();
      }
    }
    private static void btn_OnClickFree() {
      Dictionary<string,object> dictionary = new Dictionary<string, object>();
      // Preload receives a createdManekin key that holds a fixed string value.
      dictionary["createdManekin"] = "Created Manekin";
        ApplicationMonoBehaviour<SceneManager>.Instance.Load(SceneManager.SceneName.Preload,
		dictionary);
    }

    #endregion
  }
}
