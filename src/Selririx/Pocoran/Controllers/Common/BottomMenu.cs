/*
 * Runs the bottom navigation bar: five notice buttons, plus a hide button that toggles the shared
 * Menu singleton. Init wires every button and gates each through onClickedTerm. Room, Garden, Shop
 * and Item run the touch callback and then load their scene. Treasure runs the callback and then
 * goes through a tutorial check before loading a level through PhotonUtil. After wiring, all
 * badges are cleared and a coroutine loads notification state, then sets each badge. The Shop
 * badge comes from a trial-gacha check against server time.
 */
using Selririx.Framework;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;
using System;
using System.Collections;
using UnityEngine;

namespace Selririx.Pocoran.Controllers.Common
{
  public class BottomMenu : UIMonoBehaviour
  {
    public enum Name
    {
      Room,
      Garden,
      Outing,
      Shop,
      Item
    }

    private PlayMakerFSM fsm;

    public Transform container;

    public UINoticeButton btnRoom;

    public UINoticeButton btnGarden;

    public UINoticeButton btnTreasure;

    public UINoticeButton btnShop;

    public UINoticeButton btnItem;

    public UIImageButton btnHide;

    public SoundManager menuIn;

    public SoundManager menuOut;

    /// <summary>
    /// Runs before each navigation; null is allowed and simply skipped.
    /// </summary>
    protected Action onTouchedAction;

    /// <summary>
    /// The hide icon is flipped 180 degrees when the menu starts hidden. This class sets the
    /// rotation only here; the hide action does not rotate it.
    /// </summary>
    protected virtual void Awake()
    {
      Vector3 localEulerAngles;
      if (SingletonMonoBehaviour<Menu>.Instance.IsShow)
      {
        localEulerAngles = Vector3.zero;
      }
      else
      {
        localEulerAngles = new Vector3(0f, 0f, 180f);
      }
      btnHide.imgButton.transform.localEulerAngles = localEulerAngles;
    }

    /// <summary>
    /// Nothing responds until this runs. onClickedTerm is passed to every button as its click
    /// condition; for the hide button it is wrapped in a lambda.
    /// </summary>
    public virtual void Init(Action onTouchedAction, Func<bool> onClickedTerm)
    {
      this.onTouchedAction = onTouchedAction;
      btnRoom.SetAction(delegate (UINoticeButton btn)
      {
        this.OnClickButton(btn);
      }, onClickedTerm);
      btnGarden.SetAction(delegate (UINoticeButton btn)
      {
        this.OnClickButton(btn);
      }, onClickedTerm);
      btnTreasure.SetAction(delegate (UINoticeButton btn)
      {
        if (onTouchedAction != null)
        {
          onTouchedAction();
        }
        // If Tutorial.Is does not report Equal for these IDs, Tutorial.Check runs for 101 and its
        // callback loads the level. Otherwise the tap only runs onTouchedAction.
        if (!Selririx.Pocoran.Manager.Tutorial.Is(101L, 1010009L, Selririx.Pocoran.Manager.Tutorial.Operator.Equal))
        {
          Selririx.Pocoran.Manager.Tutorial.Check(101L, delegate
          {
            PhotonUtil.LoadLevel();
          });
        }
      }, onClickedTerm);
      btnShop.SetAction(delegate (UINoticeButton btn)
      {
        this.OnClickButton(btn);
      }, onClickedTerm);
      btnItem.SetAction(delegate (UINoticeButton btn)
      {
        this.OnClickButton(btn);
      }, onClickedTerm);
      btnHide.SetAction(delegate (UIImageButton btn)
      {
        // The sound is chosen from the state before the flip: while hidden the button gets menuIn,
        // while shown it gets menuOut.
        if (!SingletonMonoBehaviour<Menu>.Instance.IsShow)
        {
          btn.clickSound = menuIn;
        }
        else
        {
          btn.clickSound = menuOut;
        }
        SingletonMonoBehaviour<Menu>.Instance.IsShow = !SingletonMonoBehaviour<Menu>.Instance.IsShow;
      }, () => onClickedTerm());
      
      // Badges are cleared first so that no stale badge shows while the asynchronous load runs.
      this.SetNotice(false, false, false, false, false);
      base.StartCoroutine(this.InnerSetNotice());

    }

    protected void SetNotice(bool room = false, bool garden = false, bool treasure = false, bool shop = false, bool item = false)
    {
      btnRoom.ShowNotice = room;
      btnGarden.ShowNotice = garden;
      btnTreasure.ShowNotice = treasure;
      btnShop.ShowNotice = shop;
      btnItem.ShowNotice = item;
    }

    protected IEnumerator InnerSetNotice()
    {
      bool complete = false;
      ApplicationMonoBehaviour<BrowsStatusManager>.Instance.LoadNewNotification(delegate
      {
        complete = true;
      });

      // The callback only sets a flag; if LoadNewNotification never calls back, the coroutine
      // stays suspended here.
      yield return new WaitUntil(() => complete);
      
      // Destroyed Unity objects compare equal to null, so each button is checked after the wait
      // before it is used.
      if (btnItem != null)
      {
        btnItem.ShowNotice = ApplicationMonoBehaviour<BrowsStatusManager>.Instance.MenuItemStatus;
      }
      if (btnRoom != null)
      {
        btnRoom.ShowNotice = ApplicationMonoBehaviour<BrowsStatusManager>.Instance.GreetingActivityStatus;
      }
      if (btnGarden != null)
      {
        btnGarden.ShowNotice = ApplicationMonoBehaviour<BrowsStatusManager>.Instance.WateringActivityStatus;
      }
      if (btnShop != null)
      {
        // The Shop badge turns on only if a schedule exists, it is open at the server time and no
        // trial result is recorded; otherwise it stays off from the earlier clear. Request errors
        // are only logged.
        GachaReservedTrialCheckDao gachaReservedTrialCheckDao = new GachaReservedTrialCheckDao();
        gachaReservedTrialCheckDao.Request(delegate (GachaReservedTrialResultResponse res)
        {
          ApplicationMonoBehaviour<DateTimeManager>.Instance.GetTime(delegate (DateTime now)
          {
            GachaTrialSchedule gachaTrialSchedule = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetGachaTrialSchedule();
            if (gachaTrialSchedule == null)
            {
              Debug.Log("お試しガチャ開催期間情報がありません");
            }
            else if (gachaTrialSchedule.IsOpen(now) && res.trialResult == null)
            {
              btnShop.ShowNotice = true;
            }
          }, null, null, null);
        }, delegate (Exception err)
        {
          Debug.LogError(err);
        }, null, null);
      }
    }

    protected void OnClickButton(UINoticeButton btn)
    {
      if (onTouchedAction != null)
      {
        onTouchedAction();
      }
      btn.LoadScene();
    }
  }
}
