/*
 * Holds an item evolution result and its Requirement; Execute consumes the requirement's diamonds
 * and candy, then calls Init on the top menu diamond element.
 */
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Models;
using Selririx.Framework;

namespace Selririx.Pocoran.Model
{
    public class EvolutionPromoteResponse
    {
        public ItemEvolutionResult result;
        public Selririx.Pocoran.Models.Requirement requirement;

        public void Execute()
        {
            // With no requirement, nothing is consumed and the menu is left as it was.
            if (requirement != null)
            {
                requirement.ConsumeDiamondAndCandy();
                Menu.Instance.topMenu.diamond.Init();
            }
        }
    }
}
