/*
 * The serializable evolution status of one owned item: its kind, its evolution level and its
 * estimatedAt time.
 */
using System;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// Item evolution status.
	/// </summary>
	[Serializable]
	public class ItemEvolutionStatus {
		
		public long ownedIdentifiedItemId;
		
		public string kind;
		
		public DateTime estimatedAt;
		
		public long evolutionLevel;
	}
}
