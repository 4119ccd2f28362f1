/*
 * Looks up sprites by string key from a serialized list of key and sprite pairs, building a
 * dictionary from the list on the first Get.
 */
namespace Selririx.Pocoran.Models
{
    using System.Collections.Generic;
    using UnityEngine;

    public class SpriteAtlas : ListingScriptableObject<AtlasData>
    {
        private bool init = false;
        private Dictionary<string, Sprite> atlasMap = new Dictionary<string, Sprite>();

        public Sprite Get(string key)
        {
            if(!init)
            {
                this.CreateMap();
            }

            // Unknown keys return null.
            if(atlasMap.ContainsKey(key))
            {
                return atlasMap[key];
            }

            return null;
        }

        /// <summary>
        /// Rebuilds the map from datas, and when keys repeat the later entry wins. Call it again
        /// after datas changes, because Get builds the map only once.
        /// </summary>
        public void CreateMap()
        {
            atlasMap.Clear();
            init = false;
            foreach(AtlasData data in datas)
            {
                atlasMap[data.key] = data.sprite;
            }
            init = true;
        }
    }

    [System.Serializable]
    public class AtlasData
    {
        public string key;
        public Sprite sprite;
        public int order;

        public AtlasData(string key, Sprite sprite)
        {
            this.key = key;
            this.sprite = sprite;
        }
    }
}
