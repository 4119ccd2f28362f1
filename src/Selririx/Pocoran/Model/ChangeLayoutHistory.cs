/*
 * Records when a territory's layout location changed, holding location as the lowercase text of a
 * Location value that GetLoacation parses back.
 */
using System;
using UnityEngine;

namespace Selririx.Pocoran.Model
{
    /// <summary>
    /// メモリ内テリトリー（いつ外に出たか履歴）
    /// </summary>
    [System.Serializable]
    public class ChangeLayoutHistory
    {
        public long territoryId;
        public string location;
        public DateTime changedAt;

        public enum Location
        {
            Unknown,
            Room,
            Islands
        }

        public ChangeLayoutHistory() { }

        /// <summary>
        /// Compares location with each enum name lowercased, so "islands" gives Islands, while
        /// "Islands", a null location or any other text falls through to Unknown.
        /// </summary>
        public ChangeLayoutHistory.Location GetLoacation()
        {
            try
            {
                foreach (ChangeLayoutHistory.Location type in Enum.GetValues(typeof(ChangeLayoutHistory.Location)))
                {
                    if (type.ToString().ToLower().Equals(location))
                    {
                        return type;
                    }
                }
                return ChangeLayoutHistory.Location.Unknown;
            }
            catch (Exception) { }
            return ChangeLayoutHistory.Location.Unknown;
        }
    }
}
