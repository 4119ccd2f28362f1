/*
 * Describes one gacha trial: series, transaction id, required diamonds, whether it was received
 * and when it expires.
 */
using System;

namespace Selririx.Pocoran.Model
{
    [System.Serializable]
    public class GachaTrialResult
    {
        public long gachaSeriesId;
        public long transactionId;
        public long requiredDiamond;
        public bool isReceived;
        public DateTime expiredAt;
    }
}
