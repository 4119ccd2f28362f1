/*
 * Builds lookup tables from three serialized master assets in Awake and answers layer queries from
 * them. Overlap data and layer names are grouped by layer id, and each disabled layer maps to the
 * default outfit layer it turns off; unknown layers give null or empty results rather than
 * throwing. GetLikeName picks the registered layer name closest to a given file name, using a
 * score based on character positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Selririx.Framework;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;

using UnityEngine;

using Object = UnityEngine.Object;

namespace Selririx.Pocoran.Manager
{
    public class ClientDataManager : SingletonMonoBehaviour<ClientDataManager>
    {
        public SpineLayer spineLayer;
        public SpineOverlap spineOverlap;
        public DisableDefaultOutfitMaster disableDefaultOutfitMaster;

        private Dictionary<long, List<SpineOverlapData>> overlapMap = new Dictionary<long, List<SpineOverlapData>>();
        private Dictionary<long, List<string>> layerNameMap = new Dictionary<long, List<string>>();
        private Dictionary<long, long> disableDefaultOutfitMap = new Dictionary<long, long>();
        public List<string> layerNameList = new List<string>();

        protected override void Awake()
        {
            // All three loops run from the end of their source lists, so each grouped list holds
            // its entries in reverse of asset order, and layerNameList keeps any duplicate names.
            for (var i = spineOverlap.datas.Count - 1; i >= 0; i--)
            {
                if (!overlapMap.ContainsKey(spineOverlap.datas[i].layerType))
                {
                    overlapMap[spineOverlap.datas[i].layerType] = new List<SpineOverlapData>();
                }
                overlapMap[spineOverlap.datas[i].layerType].Add(spineOverlap.datas[i]);
            }

            for (var i = spineLayer.datas.Count - 1; i >= 0; i--)
            {
                if (!layerNameMap.ContainsKey(spineLayer.datas[i].layer))
                {
                    layerNameMap[spineLayer.datas[i].layer] = new List<string>();
                }
                layerNameMap[spineLayer.datas[i].layer].Add(spineLayer.datas[i].GetLayerName());
                layerNameList.Add(spineLayer.datas[i].GetLayerName());
            }

            // When two entries disable the same layer, the assignment made last wins; because the
            // loop runs backwards, that is the entry nearest the start of the asset list.
            for (var i = disableDefaultOutfitMaster.datas.Count - 1; i >= 0; i--)
            {
                for (var j = disableDefaultOutfitMaster.datas[i].disableLayers.Count - 1; j >= 0; j--)
                {
                    var ddom = disableDefaultOutfitMaster.datas[i];
                    disableDefaultOutfitMap[ddom.disableLayers[j]] = ddom.defaultOutfitLayer;
                }
            }
        }

        public List<SpineOverlapData> GetOverlapLayers(long layer)
        {
            if (overlapMap.ContainsKey(layer))
            {
                // The stored list itself is returned, so a caller that changes it also changes the
                // map.
                return overlapMap[layer];
            }
            return null;
        }

        public List<string> GetLayerNames(long layer)
        {
            if (!layerNameMap.ContainsKey(layer))
            {
                return null;
            }
            return layerNameMap[layer];
        }

        public bool HasLayerName(long layer, string fileName)
        {
            var layers = GetLayerNames(layer);
            return layers != null && layers.Contains(fileName);
        }

        public string GetLikeName(long layer, string fileName)
        {
            // fileName must not be null. Each candidate is scored position by position: +1 for a
            // matching character, -1 for a mismatch, and -1 for every character one string has
            // beyond the other. For "hat_a", the name "hat_b" scores 4-1=3 and "hat" scores 3-2=1,
            // so "hat_b" wins.
            var charSet = fileName.ToCharArray();
            var layers = GetLayerNames(layer);
            if (layers == null || layers.Count == 0)
            {
                return string.Empty;
            }
            var maxScore = int.MinValue;
            var bestName = string.Empty;
            var csLen = charSet.Length;
            var laLen = layers.Count;
            for (var i = laLen - 1; i >= 0; i--)
            {
                var charSet2 = layers[i].ToCharArray();
                var cs2Len = charSet2.Length;
                var l = Mathf.Max(csLen, cs2Len);
                var score = 0;
                for (var j = 0; j < l; j++)
                {
                    if (j < csLen && j < cs2Len)
                    {
                        score += charSet[j] != charSet2[j] ? -1 : 1;
                    }
                    else
                    {
                        score--;
                    }
                }
                // The strict comparison keeps the first candidate found on a tie, which in this
                // backward scan is the one with the higher index.
                if (score > maxScore)
                {
                    maxScore = score;
                    bestName = layers[i];
                }
            }
            return bestName;
        }

        /// <summary>
        /// Collects the default outfit layers switched off by any equipped layer, scanning
        /// equipedLayers from the end; an equipped layer that is not in the map adds nothing.
        /// </summary>
        public List<long> GetDisableDefaultOutfitLayers(List<long> equipedLayers)
        {
            var layers = new List<long>();
            for (var i = equipedLayers.Count - 1; i >= 0; i--)
            {
                if (disableDefaultOutfitMap.ContainsKey(equipedLayers[i]))
                {
                    layers.AddIfNotExists(disableDefaultOutfitMap[equipedLayers[i]]);
                }
            }
            return layers;
        }
    }
}
