/*
 * Records one gacha draw with its series, item and time, holding kind as lowercase text that
 * GetKind maps back to a GachaKind.
 */
using System;
using UnityEngine;

namespace Selririx.Pocoran.Model
{
    /// <summary>
    /// メモリ内ガチャ履歴
    /// </summary>
    [System.Serializable]
    public class GachaHistory
    {
        public long gachaSeriesId;
        public long itemId;
        public string kind;
        public DateTime lottedAt;

        public enum GachaKind
        {
            Unknown,
            Avatar,
            Interior
        }

        public GachaHistory() { }

        /// <summary>
        /// Matches kind against each lowercased enum name, so "avatar" gives Avatar, while null,
        /// "Avatar" or unknown text gives Unknown.
        /// </summary>
        public GachaHistory.GachaKind GetKind()
        {
            try
            {
                foreach (GachaHistory.GachaKind type in Enum.GetValues(typeof(GachaHistory.GachaKind)))
                {
                    if (type.ToString().ToLower().Equals(kind))
                    {
                        return type;
                    }
                }
                return GachaHistory.GachaKind.Unknown;
            }
            catch (Exception) { }
            return GachaHistory.GachaKind.Unknown;
        }
    }
}
