/*
 * Decides whether the garden player may move and whether a pointer position is a valid move
 * target, and exposes one shared instance. The move check combines the grid walker's readiness,
 * the player manager's stop flag and a tutorial condition, and while watering it also needs the
 * drop group's completion. The point check looks at the UI object under the pointer.
 */
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Triggers;
using Selririx.Pocoran.Utils;
using UnityEngine;

namespace Selririx.Pocoran.Controllers
{
  /// <summary>
  /// お庭のプレイヤーコントローラ。移動が可能かを状態を管理することにより、判定。
  /// </summary>
  public class GardenPlayerController : PlayerBase
  {
    /// <summary>
    /// 水をあげるときだけ使う。
    /// </summary>
    [HideInInspector]
    public WateringDropGroupController wateringDropGroupController;

    /// <summary>
    /// Hides the base Instance with a lazily resolved one. The first access searches the scene for
    /// an existing component and, if there is none, creates a new GameObject carrying it, so the
    /// getter yields a component even when none was placed in the scene.
    /// </summary>
    public static new GardenPlayerController Instance
    {
      get
      {
        if (instance == null)
        {
          instance = (GardenPlayerController)FindObjectOfType(typeof(GardenPlayerController));
          if (instance == null)
          {
            var type = typeof(GardenPlayerController);
            var obj = new GameObject(type.ToString(), type);
            instance = obj.GetComponent<GardenPlayerController>();
          }
        }
        return instance;
      }
    }

    private static GardenPlayerController instance;

    /// <summary>
    /// Determines whether this instance is click moveable point .
    /// </summary>
    /// <returns><c>true</c> if this instance is click moveable point ; otherwise, <c>false</c>.</returns>
    public override bool IsClickMoveablePoint()
    {
        var listResult = UGUIUtil.GetPointerOverUIObject();
        if (listResult == null || listResult.Count == 0)
        {
            return true;
        }

        // Only the first raycast result is checked. It counts as walkable when it belongs to a
        // garden whose territory allows standing on it, and any other UI hit blocks the move. No
        // UI hit at all also allows it.
        var rayCastResult = listResult [0];
        var garden = rayCastResult.gameObject.GetComponentInParent<GardenController> ();
        if (garden != null && garden.GetItemInfo<UserGarden>().GetMaster().GetTerritoyModel().CanStandOn) {
            return true;
        }

        return false;
    }

    public override bool CanMovePlayer()
    {
        if (Tutorial.Is(101, -1, Tutorial.Operator.Equal)) {
            return false;
        }

        // While a watering drop group is assigned, movement also waits until that group reports
        // IsTouchedAllComplete.
        if (wateringDropGroupController == null) {
            return gridWalk.isReady && !SingletonMonoBehaviour<PlayerManager>.Instance.stop;
        } else {
            return gridWalk.isReady && !SingletonMonoBehaviour<PlayerManager>.Instance.stop && wateringDropGroupController.IsTouchedAllComplete();
        }
    }
  }
}
