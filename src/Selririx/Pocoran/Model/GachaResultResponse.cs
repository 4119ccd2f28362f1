/*
 * Reply to a gacha draw carrying the trial result, the identified prizes, the spentDiamond and
 * totalDiamond counts, and a spent owned gacha ticket id.
 */
using System;
using System.Collections.Generic;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Common;
namespace Selririx.Pocoran.Model
{
    [System.Serializable]
    public class GachaResultResponse
    {

        public GachaTrialResult trialResult;
        public List<GachaIdentifiedPrizeResult> identifiedPrizeResults;
        public long spentDiamond;
        public long totalDiamond;
        public long spentOwnedGachaTicketId;
    }
}
