/*
 * ScriptableObject asset holding a garden range, which ToFieldRange copies into a new FieldRange.
 */
namespace Selririx.Pocoran.Models
{
    using Selririx.Pocoran.Managers;
    using UnityEngine;

    [System.Serializable]
    public class GardenRangeData : ScriptableObject
    {
        public int depth;
        public int width;
        public int height;
        public Vector2 origin;

        /// <summary>
        /// The int casts truncate toward zero, so origin (2.7, -1.5) gives originX 2 and originY
        /// -1.
        /// </summary>
        public FieldRange ToFieldRange()
        {
            FieldRange range = new FieldRange();
            range.depth = depth;
            range.width = width;
            range.height = height;
            range.originX = (int)origin.x;
            range.originY = (int)origin.y;
            return range;
        }
    }
}
