/*
 * Asset listing Spine layer entries, each with a name, layer number, rectangle and changeable
 * flag.
 */
namespace Selririx.Pocoran.Models
{
    using UnityEngine;

    public class SpineLayer : ListingScriptableObject<SpineLayerData>
    {
        
    }

    [System.Serializable]
    public class SpineLayerData
    {
        public string name;
        public long layer;
        public int x;
        public int y;
        public int width;
        public int height;
        public bool changeable;

        private string layerName;

        /// <summary>
        /// Keeps the text after the last slash, so a/b/c gives c, and a name without a slash is
        /// kept whole. The result is cached in a private field that Unity does not serialize, and
        /// an empty result is recomputed on each call.
        /// </summary>
        public string GetLayerName()
        {
            if(string.IsNullOrEmpty(layerName))
            {
                layerName = name.Substring(name.LastIndexOf("/") + 1);
            }
            return layerName;
        }
    }
}
