using System;
using Selririx.Pocoran.Models;
namespace Selririx.Pocoran.Model {

	/// <summary>
	/// Vote Prepareの結果
	/// </summary>
	[Serializable]
	public class VotePrepareResult{
		
		/// <summary>
		/// 投稿を一意に指定するためのID
		/// </summary>
		public long contestVoteId;
		
		/// <summary>
		/// 抽選した３つの投稿情報
		/// </summary>
		public VoteEntry[] entries;
		
		/// <summary>
		/// 投票消費コスト
		/// </summary>
		public Requirement requirement;
	}
}
