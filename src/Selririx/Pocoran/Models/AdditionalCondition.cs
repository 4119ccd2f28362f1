/*
 * Extra condition for starting a task: a required number of allies together with a requirement.
 */
namespace Selririx.Pocoran.Models
{
    public class AdditionalCondition
    {
        public int requiredNumberOfAllies;
        public Requirement requirement;
    }
}
