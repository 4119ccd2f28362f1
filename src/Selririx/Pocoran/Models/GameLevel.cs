/*
 * Serializable data for one game level: its number, exp, unlocked items and a diamond amount read
 * through GetDiamond.
 */
using System;

using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Models {
	[Serializable]
	public class GameLevel {
		public long level;
		public long exp;
		public System.Collections.Generic.List<UnlockedItem> unlockedItems;
		public long diamond;

		public long GetDiamond() {
			return diamond;
		}
	}
}
