using System;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// アイテム進化レスポンス
	/// </summary>
	[Serializable]
	public class ItemEvolveResponse {
		/// <summary>
		/// Shares ItemEvolutionResult and Requirement with ItemEvolutionConfirmResponse.
		/// </summary>
		public ItemEvolutionResult result;
		
		/// <summary>
		/// 必要素材
		/// </summary>
		public Requirement requirement;
	}
}
