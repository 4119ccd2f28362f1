/*
 * Downloads one completed quest history entry. The id is formatted into the {0} of the endpoint.
 */
using System;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Dao
{
	/// <summary>
	/// 達成したクエストの履歴1件
	/// </summary>
	public class QuestHistoryDao : DaoBase<QuestModel>
	{
		protected override string ApiEndpointUrl
		{
			get { return "/api/users/@me/quest/history/{0}"; }
		}

		public override bool ReqireAuthorization { get { return true; } }

		public void DownloadByQuestHistoryId(long questHistoryId, Action<QuestModel> onNext, Action<Exception> onError)
		{
			// GetUrl still holds the {0} placeholder, which string.Format fills with the history
			// id.
			Download(string.Format(GetUrl(), questHistoryId), onNext, onError);
		}
	}
}
