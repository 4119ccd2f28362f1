/*
 * Execute passes the watering results to FlowerBedResult.ExecuteList, raises a network error alert
 * if any bed is not at Kadan.SAPLING or Kadan.LEAVES, then consumes the requirement's items,
 * diamonds and candy.
 */
using System.Collections.Generic;
using System.Linq;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Model
{
    public class FlowerBedWateringResponse
    {
        public List<FlowerBedResult> result;
        public Requirement requirement;

        public void Execute()
        {
            FlowerBedResult.ExecuteList(result);
            // result must not be null because Any is called on it, and an empty list raises no
            // alert.
            if (result.Any(obj => !(obj.flowerBed.growingStatus == Kadan.SAPLING || obj.flowerBed.growingStatus == Kadan.LEAVES)))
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
