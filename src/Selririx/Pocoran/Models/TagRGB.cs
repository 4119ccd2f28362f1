/*
 * Returns a colour for a tag key from the serialized list, caching each colour it finds in a
 * dictionary.
 */
namespace Selririx.Pocoran.Models
{
    using System.Collections.Generic;
    using UnityEngine;

    public class TagRGB : ListingScriptableObject<TagRGBData>
    {
        private Dictionary<string, Color> map = new Dictionary<string, Color>(); 

        public Color GetColor(string key)
        {
            if(map.ContainsKey(key))
            {
                return map[key];
            }
            TagRGBData data = datas.Find(a => a.key == key);
            // Missing keys give white and are not cached, so every such call searches datas again.
            if(data == null)
            {
                return Color.white;
            }

            map[key] = data.GetColor();
            return map[key];
        }

        /// <summary>
        /// Empties the cache so that later lookups read datas again.
        /// </summary>
        public void Clear()
        {
            map.Clear();
        }
    }
}
