/*
 * Wraps a dictionary of flower bed data, reading and writing its isometric position and growth
 * stage by key. The stage is stored as the name of a FlowerGrowingStatus value, and the Can
 * methods compare that name to decide which actions the current stage allows.
 */
using System.Collections.Generic;
using Selririx.Pocoran.Net;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Managers;
using DateTimeExtension = Selririx.Pocoran.Utils.DateTimeExtension;
using DictionaryExtensions = Selririx.Pocoran.Utils.DictionaryExtensions;

namespace Selririx.Pocoran.Models.Island {
    public class FlowerBed
    {
        private Dictionary<string, object> info;

        public enum FlowerGrowingStatus
        {
            FlowerNothing = 0,
            FlowerSeed,
            FlowerSapling,
            FlowerLeaves,
            FlowerBloom
        }

        /// <summary>
        /// Keeps the given dictionary itself rather than a copy, so the setters change the caller's
        /// data.
        /// </summary>
        public FlowerBed(Dictionary<string, object> info)
        {
			this.info = info;
        }

        public int IsometoricPositionX
        {
            get { return info.GetInt("positionX"); }
            set { this.info["positionX"] = value; }
        }

        public int IsometoricPositionY
        {
            get { return info.GetInt("positionY"); }
			set { this.info["positionY"] = value; }
        }

		public string CurrentGrowingStatus
		{
			// Passes FlowerNothing's name as the fallback, so a bed with no stored stage reads as
			// empty and can take a seed.
			get { return info.GetString("growingStatus", FlowerGrowingStatus.FlowerNothing.ToString()); }
			set { this.info["growingStatus"] = value; }
		}

		public bool CanPlantSeed()
		{
			return this.CurrentGrowingStatus == FlowerGrowingStatus.FlowerNothing.ToString();
		}

		/// <summary>
		/// Watering is allowed at the seed and leaves stages only, not at sapling or bloom.
		/// </summary>
		public bool CanWartering()
		{
			return (this.CurrentGrowingStatus == FlowerGrowingStatus.FlowerSeed.ToString() || this.CurrentGrowingStatus == FlowerGrowingStatus.FlowerLeaves.ToString());
		}

		public bool CanCollect()
		{
			return (this.CurrentGrowingStatus == FlowerGrowingStatus.FlowerBloom.ToString());
		}
    }
}
