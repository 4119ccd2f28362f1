using System;

namespace Selririx.Pocoran.Model {
	/// <summary>
	/// Vote Prepareレスポンス
	/// </summary>
	[Serializable]
	public class VotePrepareResponse {
		/// <summary>
		/// Prepare
		/// </summary>
		public Model.VotePrepareResult result;
	}
}
