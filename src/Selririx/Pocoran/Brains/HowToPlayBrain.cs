/*
 * Shows how-to-play banners. ShowTopBanners waits until InitTopBanner returns true and then asks
 * for the current time. With that time and the user's status, it picks banners for the how_to_play
 * placement and shows the banner group. Errors from the time request go to OnError.
 */
using System.Collections;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Brains {
  public class HowToPlayBrain : BaseBrain<HowToPlayBrain> {
    #region Public fields

    public BannerGroupController topBanner;
    #endregion

    #region Methods

    private IEnumerator ShowTopBanners() {
      yield return new WaitUntil(() => ApplicationMonoBehaviour<ServerMasterManager>.Instance.InitTopBanner());
      ApplicationMonoBehaviour<DateTimeManager>.Instance.GetTime(now => {
        var status = ApplicationMonoBehaviour<UserDataManager>.Instance.GetStatus();
        var banners = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetBanners(now, BannerModel.Placement.how_to_play, status);
        // When no banner matches, topBanner is left as it is and never shown.
        if (banners.Count > 0) {
          topBanner.SetInfos(banners, false);
          topBanner.Show();
        }
      }, OnError);
    }
    #endregion
  }
}
