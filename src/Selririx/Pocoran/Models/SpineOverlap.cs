/*
 * Asset listing overlap entries with slot, file, layer type, layer number and order;
 * SearchNextLayer looks up a layer number not yet in use.
 */
namespace Selririx.Pocoran.Models
{
    using System.Collections.Generic;
    using UnityEngine;

    public class SpineOverlap : ListingScriptableObject<SpineOverlapData>
    {
        /// <summary>
        /// Returns the layerNumber of the first entry, in list order, that has the given layerType
        /// and a number not in currentAllLayers, or -1 if there is none. For example, type 2 with
        /// numbers 10 and 11 and a current list of [10] gives 11.
        /// </summary>
        public long SearchNextLayer(long layer, List<long> currentAllLayers)
        {
            SpineOverlapData data = datas.Find(a => a.layerType == layer && !currentAllLayers.Contains(a.layerNumber));
            if(data != null)
            {
                return data.layerNumber;
            }
            return -1;
        }
    }

    [System.Serializable]
    public class SpineOverlapData
    {
        public string slot;
        public string file;
        public long layerType;
        public long layerNumber;
        public long order;
    }
}
