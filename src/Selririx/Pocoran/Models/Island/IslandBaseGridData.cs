/*
 * Asset listing integer x, y and z grid coordinates for the island base.
 */
namespace Selririx.Pocoran.Models.Island
{
    using UnityEngine;

    public class IslandBaseGridData : ListingScriptableObject<IslandBaseGrid>
    {
        
    }

    [System.Serializable]
    public class IslandBaseGrid
    {
        public int x;
        public int y;
        public int z; 
    }
}
