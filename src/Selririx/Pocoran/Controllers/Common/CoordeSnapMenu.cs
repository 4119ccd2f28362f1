/*
 * Shows a single shared snap menu, loaded from a prefab, that follows a target transform on
 * screen. One button opens the everyone's-outfit popup for the current series and runs the finish
 * callback after the avatar texture reloads. Another opens the two-person snap popup with the
 * callback, and the cover button just closes and finishes. Open must come before any button press
 * so that seriesId and finishedAction are set.
 */
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers.Shop.Gacha;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using System;
using UnityEngine;

namespace Selririx.Pocoran.Controllers.Common
{
  public class CoordeSnapMenu : MonoBehaviour
  {
    private long seriesId;

    public GameObject Root;

    public UICommonButton buttonSnap;

    public UICommonButton buttonSnap2;

    public UICommonButton buttonCover;

    private Action finishedAction;

    private Transform syncTarget;

    public UnityEngine.Vector3 offsetPos = new UnityEngine.Vector3(400f, -160f, 0f);

    /// <summary>
    /// Create builds the instance only once; later calls return it and ignore their parent and
    /// target arguments.
    /// </summary>
    private static CoordeSnapMenu inst;

    public static CoordeSnapMenu Instance
    {
      get
      {
        return inst;
      }
    }

    public static CoordeSnapMenu Create(Transform parent, Transform sync_target)
    {
      if (inst == null)
      {
        inst = Instantiate(UnityEngine.Resources.Load<CoordeSnapMenu>("Prefabs/Common/CoordeSnapMenu"));
        inst.Init(parent, sync_target);
      }
      return inst;
    }

    private void Update()
    {
      if (Root.activeSelf && syncTarget)
      {
        // Adds the local positions of the target, its parent and its grandparent, so the target
        // needs two ancestors. Example: (5,5) + (10,0) + (0,20) + offset (400,-160) gives
        // (415,-135).
        Vector3 a = syncTarget.parent.localPosition + syncTarget.parent.parent.localPosition;
        base.transform.localPosition = a + syncTarget.transform.localPosition + offsetPos;
      }
    }

    public void Init(Transform parent, Transform sync_target)
    {
      base.transform.SetParent(parent, false);
      syncTarget = sync_target;
      buttonSnap.SetAction(delegate (UICommonButton btn)
        {
          Close();
          EveryonesOutiftPopup popup = SingletonMonoBehaviour<PopupManager>.Instance.CreateOnPopupOverlay<EveryonesOutiftPopup>(UnityEngine.Resources.Load<EveryonesOutiftPopup>("Prefabs/Popup/EveryonesOutfitPopup"));
          popup.SetInfo(seriesId, delegate
          {
            ApplicationMonoBehaviour<UserAvatarTextureManager>.Instance.ReloadSelfTexture(delegate (ManekinTextureCacheData tex)
            {
              // The finish callback runs whether the texture reload succeeds or fails, so the
              // caller always gets control back.
              finishedAction();
            }, delegate (Exception error)
            {
              finishedAction();
            });
          });
        }, () => true);
      buttonSnap2.SetAction(delegate (UICommonButton btn)
      {
        Close();
        CoordeSnapTwoPopup.Create(finishedAction);
      }, () => true);
      buttonCover.SetAction(delegate (UICommonButton btn)
      {
        Close();
        finishedAction();
      }, () => true);
      // Init ends hidden; the menu appears only when Open is called.
      Close();
    }

    public void Open(long series_id, Action finished_action)
    {
      Root.SetActive(true);
      seriesId = series_id;
      finishedAction = finished_action;
    }

    private void Close()
    {
      Root.SetActive(false);
    }
  }
}
