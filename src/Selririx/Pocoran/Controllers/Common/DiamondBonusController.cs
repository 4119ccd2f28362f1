/*
 * Shows up to four diamond icons based on the user's diamond count when the object starts. A click
 * on the attached Button opens the bonus web page, and the callback passed with it returns the
 * current brain FSM to idle.
 */
using Selririx.Framework;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controllers.Common
{
  public class DiamondBonusController : UIMonoBehaviour
  {
    [SerializeField]
    private Image diamond1;

    [SerializeField]
    private Image diamond2;

    [SerializeField]
    private Image diamond3;

    [SerializeField]
    private Image diamond4;

    private void Start()
    {
      UserStatus status = ApplicationMonoBehaviour<UserDataManager>.Instance.GetStatus();
      // Each threshold adds one icon: below 1000 no sprite is changed, from 1000 one, from 3000
      // two, from 5000 three, and from 7000 all four. Example: 4200 sets levels 1 and 2. The last
      // test is always true by the time it is reached.
      if (status.diamond < 1000)
      {
      }
      else if (status.diamond < 3000)
      {
        diamond1.sprite = GetDiamondImage(1);
      }
      else if (status.diamond < 5000)
      {
        diamond1.sprite = GetDiamondImage(1);
        diamond2.sprite = GetDiamondImage(2);
      }
      else if (status.diamond < 7000)
      {
        diamond1.sprite = GetDiamondImage(1);
        diamond2.sprite = GetDiamondImage(2);
        diamond3.sprite = GetDiamondImage(3);
      }
      else if (status.diamond >= 7000)
      {
        diamond1.sprite = GetDiamondImage(1);
        diamond2.sprite = GetDiamondImage(2);
        diamond3.sprite = GetDiamondImage(3);
        diamond4.sprite = GetDiamondImage(4);
      }
      // A Button is expected on this same GameObject; the listener is added once, in Start.
      Button component = GetComponent<Button>();
      component.onClick.AddListener(delegate
      {
        SingletonMonoBehaviour<PopupManager>.Instance.CreateWebView(GlobalSettings.ApiEndPointUrl + "/@me/bonus-by-saving-diamond", delegate
        {
          ColomeUtil.GetCurrentBrainFsm().GoIdle();
        });
      });
    }

    private Sprite GetDiamondImage(int level)
    {
      // Builds the path from the level, e.g. 3 gives "Sprite/DiaBonus/diabonus_icon_3";
      // Resources.Load returns null if no sprite is found there.
      return Resources.Load<Sprite>("Sprite/DiaBonus/diabonus_icon_" + level);
    }
  }
}
