/*
 * Contract for a field object bound to one contest: it is initialized from a contest model,
 * reports that contest's id, and emits itself when tapped.
 */
using System;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// フィールドに置かれたコンテスト投票の入口
	/// </summary>
	public interface IVoteObjectController
	{
		/// <summary>受け持つコンテストのID</summary>
		long ContestId { get; }

		/// <summary>タップされた時</summary>
		IObservable<IVoteObjectController> OnTapAsObservable { get; }

		void Initialize(ContestModel contestModel);
	}
}
