/*
 * Lists the prizes from a trial item purchase along with the spentDiamond and totalDiamond counts.
 */
using System.Collections.Generic;

namespace Selririx.Pocoran.Model
{
    [System.Serializable]
    public class GachaTrialItemPurchaseResponse
    {
        public List<GachaIdentifiedPrizeResult> identifiedPrizeResults;
        public long spentDiamond;
        public long totalDiamond;
    }
}
