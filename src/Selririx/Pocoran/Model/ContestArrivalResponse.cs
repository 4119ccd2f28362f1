/*
 * Holds one page of contest vote entries together with the total count and the page number.
 */
using System;

namespace Selririx.Pocoran.Model
{
    [System.Serializable]
    public class ContestArrivalResponse
    {
        public int total;
        public int page;
        public VoteEntry[] result;
    }
}
