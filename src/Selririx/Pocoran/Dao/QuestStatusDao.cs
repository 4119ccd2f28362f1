/*
 * Checks one quest's achievement status. It is reached through the static Send, which reuses one
 * shared instance and puts the quest id into the URL.
 */
using System;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Dao
{
    /// <summary>
    /// クエストの達成状況 (タスク参加の条件になるクエストを達成したか)
    /// </summary>
    public class QuestStatusDao : DaoBase<AvailabilityStatusCheckList>
    {
        /// <summary>
        /// Shared instance used by Send, so callers need not create their own.
        /// </summary>
        public static readonly QuestStatusDao Instance = new QuestStatusDao();

        protected override string ApiEndpointUrl
        {
            get { return "/api/users/@me/quest/{0}/status"; }
        }

        public override bool ReqireAuthorization
        {
            get { return true; }
        }

        /// <summary>
        /// onError may be left out. For example, questId 12 fills {0} of the endpoint with "12".
        /// </summary>
        public static void Send(long questId, Action<AvailabilityStatusCheckList> onNext, Action<Exception> onError = null)
        {
            Instance.Download(string.Format(Instance.GetUrl(), questId), onNext, onError);
        }
    }
}
