/*
 * Tag key with 0 to 255 channel values; GetColor divides each by 255, so (255, 128, 0) gives about
 * (1, 0.502, 0) with alpha 1.
 */
namespace Selririx.Pocoran.Models
{
    using UnityEngine;

    [System.Serializable]
    public class TagRGBData
    {
        public string key;
        public int r;
        public int g;
        public int b;

        public Color GetColor()
        {
            return new Color(r / 255f, g / 255f, b / 255f);
        }
    }
}
