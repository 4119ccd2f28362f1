/*
 * One prize from a draw: item, rarity, the owned item id, when it was obtained and an isNew flag.
 */
using System;

namespace Selririx.Pocoran.Model
{
    [System.Serializable]
    public class GachaIdentifiedPrizeResult
    {
        public long itemId;
        public long rarity;
        public long ownedIdentifiedItemId;
        public DateTime obtainedAt;
        public bool isNew;
    }
}
