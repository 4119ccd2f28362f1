using System;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// Item evolution confirm response.
	/// </summary>
	[Serializable]
	public class ItemEvolutionConfirmResponse {
		
		/// <summary>
		/// Same shape as ItemEvolveResponse: the evolution result plus its Requirement.
		/// </summary>
		public ItemEvolutionResult result;
		
		public Requirement requirement;
	}
}
