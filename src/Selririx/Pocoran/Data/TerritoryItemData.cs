/*
 * Asset that holds an item's sprite and its footprint on the grid: width, depth and height in
 * cells, its grid origin, and whether things can be put on it or stood on.
 */
namespace Selririx.Pocoran.Data
{
    using UnityEngine;

    /// <summary>
    /// 敷地に置くアイテムの形（占めるマスの幅・奥行き・高さ、上に置けるか・乗れるか）と画像
    /// </summary>
    [System.Serializable]
    public class TerritoryItemData : ScriptableObject
    {
        public Sprite image;
        public Vector2 gridOrigin;
        public int width;
        public int depth;
        public int height;
        public bool canPutOn;
        public bool canStandOn;
    }
}
