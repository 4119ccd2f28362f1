using System;
using System.Collections.Generic;

namespace Selririx.Pocoran.Models {

	/// <summary>
	/// Each requirement describes one step from itemIdFrom to itemIdTo together with its cost. The
	/// class holds data only, with no lookup logic.
	/// </summary>
	[Serializable]
	public class ItemEvolutionTree {
		/// <summary>
		/// アイテム進化要件.
		/// </summary>
		[Serializable]
		public class ItemEvolutionRequirement {
			/// <summary>
			/// 進化前アイテムID
			/// </summary>
			public long itemIdFrom;
			/// <summary>
			/// 進化後アイテムID
			/// </summary>
			public long itemIdTo;
			/// <summary>
			/// ミエル液の存続時間(秒)
			/// </summary>
			public long duration;
			/// <summary>
			/// 進化に必要なコスト.
			/// </summary>
			public Requirement requirement;
		}

		/// <summary>
		/// アイテムの進化段.
		/// </summary>
		public List<long> itemEvolutionStage;
		/// <summary>
		/// アイテム進化要件.
		/// </summary>
		public List<ItemEvolutionTree.ItemEvolutionRequirement> itemEvolutionRequirements;
	}
}
