/*
 * Pairs a gacha trial result with the list of prizes identified for it.
 */
using System;
using System.Collections.Generic;

namespace Selririx.Pocoran.Model
{
    [System.Serializable]
    public class GachaReservedTrialResultResponse
    {
        public GachaTrialResult trialResult;
        public List<GachaIdentifiedPrizeResult> identifiedPrizeResults;
    }
}
