/*
 * Serializable response holder carrying one long score value.
 */
using System;

namespace Selririx.Pocoran.Models
{
    [Serializable]
    public class OutfitScoreResponse
    {
        public long score;
    }
}
