/*
 * Orders gacha series by salesRankOrder, ascending by default or descending when constructed with
 * upper false, and breaks rank ties by seriesId in the same direction.
 */
using System.Collections.Generic;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Controllers.Shop.Gacha
{
    public class GachaSeriesRankCompare : IComparer<GachaSeries>
    {
        int val = 1;

        public GachaSeriesRankCompare(bool upper = true)
        {
            val = upper ? 1 : -1;
        }

        /// <summary>
        /// In the default direction, ranks 3 and 1 give 1, so rank 1 sorts first; equal ranks fall
        /// back to comparing seriesId.
        /// </summary>
        public int Compare(GachaSeries d1, GachaSeries d2)
        {
            if (d1.salesRankOrder != d2.salesRankOrder)
            {
                if (d1.salesRankOrder > d2.salesRankOrder)
                {
                    return val;
                }
                else
                {
                    return -val;
                }
            }
            else
            {
                if (d1.seriesId >= d2.seriesId)
                {
                    return val;
                }
                else
                {
                    return -val;
                }
            }
        }
    }
}
