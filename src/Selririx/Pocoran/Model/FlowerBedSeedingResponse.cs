/*
 * Applies a seeding reply with the same steps as the harvest reply, but expects each bed at
 * Kadan.SEED. Beds are refreshed and items granted, any bed with another status shows the
 * network-error alert, and then required items and diamonds/candy are deducted.
 */
namespace Selririx.Pocoran.Model
{
  using Selririx.Framework;
  using Selririx.Pocoran.Controller;
  using Selririx.Pocoran.Controllers.Common;
  using Selririx.Pocoran.Manager;
  using Selririx.Pocoran.Managers;
  using Selririx.Pocoran.Models;
  using System;
  using System.Collections.Generic;
  using UniLinq;

  [Serializable]
  public class FlowerBedSeedingResponse
  {
    public List<FlowerBedResult> result;
    public Requirement requirement;


    public void Execute()
    {
      FlowerBedResult.ExecuteList(result);

      // This check runs after ExecuteList, so any bed state it flags has already been applied
      // locally.
      if (result.Any((obj) => obj.flowerBed.growingStatus != Kadan.SEED))
      {
        AlertManager.Instance.ShowAlert(AlertManager.AlertMessage.NETWORK_ERROR, false);
      }

      if (requirement != null)
      {
        requirement.ConsumeCommodityItems();
        requirement.ConsumeDiamondAndCandy();
      }
    }
  }
}
