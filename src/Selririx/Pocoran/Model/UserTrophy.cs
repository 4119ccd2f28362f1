/*
 * Stored record of a trophy: the account id, a name and a bundle id.
 */
namespace Selririx.Pocoran.Model
{
    using System;
    using Selririx.Pocoran.Utils;

    [Serializable]
    public class UserTrophy : RecordBase
    {
        public long userAccountId;
        public string name;
        public string bundleId;
    }
}
