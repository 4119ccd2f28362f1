/*
 * Describes a donation reply: a result with the status gain and the donated item, a Requirement,
 * and a list of updated user cache strings.
 */
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Manager;
using System.Collections.Generic;
using System;

namespace Selririx.Pocoran.Model
{
    [System.Serializable]
    public class DonateResponse
    {
        public DonateResult result; 
        public Selririx.Pocoran.Models.Requirement requirement;
        public List<string> updatedUserCaches;
    }

    [System.Serializable]
    public class DonateResult
    {
        public Selririx.Pocoran.Models.StatusGain statusGain;
        /// <summary>
        /// Item id and amount that was donated, both held as long.
        /// </summary>
        public DonationItem donatedCommodity;
    }

    [System.Serializable]
    public class DonationItem
    {
        public long itemId;
        public long quantity;
    }
}
