/*
 * A typed view over a shared dictionary: each property reads and writes one key, so every set goes
 * straight into the dictionary passed to the constructor.
 */
using Selririx.Pocoran.Utils;
using System.Collections.Generic;

namespace Selririx.Pocoran.Models.Island
{
    public class FlowerSeedData
    {
        private Dictionary<string, object> info;

        public FlowerSeedData(Dictionary<string, object> info)
        {
            this.info = info;
        }

        public int Order
        {
            // Setters store boxed values, and getters read them back through the GetInt and
            // GetString helpers from Utils.
            get { return info.GetInt("button_order"); }
            set { info["button_order"] = value; }
        }
        public string SeedType
        {
            get { return info.GetString("seed_type"); }
            set { info["seed_type"] = value; }
        }
        public int SeedCount
        {
            get { return info.GetInt("seed_count"); }
            set { info["seed_count"] = value; }
        }
    }
}
