/*
 * Applies a promote reply for one bed. It stores the updated bed, and when a requirement came back
 * it deducts diamonds, candy and items, then reinitializes the top menu's diamond display.
 */
namespace Selririx.Pocoran.Model
{
  using Selririx.Framework;
  using Selririx.Pocoran.Controllers.Common;
  using Selririx.Pocoran.Managers;
  using Selririx.Pocoran.Models;
  using System;
  using UnityEngine;

  [Serializable]
  public class FlowerBedPromoteResponse
  {
    public FlowerBedResult result;
    public Requirement requirement;

    public void Execute()
    {
      UserDataManager.Instance.SetFlowerBed(result.flowerBed);

      if (requirement != null)
      {
        requirement.ConsumeDiamondAndCandy();
        requirement.ConsumeCommodityItems();
        // Runs only when costs were deducted, so the diamond display is redrawn only when the
        // balance may have changed.
        SingletonMonoBehaviour<Menu>.Instance.topMenu.diamond.Init();
      }
    }
  }
}
