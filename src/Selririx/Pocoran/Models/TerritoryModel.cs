/*
 * Footprint of a placed object with depth, width, height, origin and flags for standing and
 * putting things on it.
 */
namespace Selririx.Pocoran.Models
{
    using UnityEngine;

    [System.Serializable]
    public class TerritoryModel
    {
        public int depth;
        public int width;
        public int height;
        public Vector2 origin;
        public bool canStandOn;
        public bool canPutOn;

        /// <summary>
        /// Swaps depth and width, so 2 by 3 becomes 3 by 2. Height and origin stay the same, and
        /// two calls restore the original footprint.
        /// </summary>
        public void Rotate()
        {
            int temp = depth;
            depth = width;
            width = temp;
        }
    }
}
