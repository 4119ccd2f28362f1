/*
 * Holds a satisfied flag and a list of long values under gachaSeries.
 */
using System.Collections.Generic;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Models
{
    public class OutfitRequirement
    {
        public bool isSatisfied;
        public List<long> gachaSeries;
    }
}
