using System;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Model
{
    /// <summary>
    /// Raid polling response.
    /// </summary>
    [Serializable]
    public class RaidPollingResponse
    {
        /// <summary>
        /// 要素
        /// </summary>
        public RaidPollingResult result;

        /// <summary>
        /// 必要素材
        /// </summary>
        public Requirement requirement;
    }
}
