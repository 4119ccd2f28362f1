/*
 * Posts a like for an outfit album entry. The response type is object and no onNext is given, so
 * callers learn only of completion or error.
 */
using System;
using System.Collections.Generic;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Dao
{
  public class LikeOtherUserDao : DaoBase<object>
  {
    protected override string ApiEndpointUrl
    {
      get { return "/api/users/@me/outfit-album/{0}/like"; }
    }

    public override bool IsDummy { get { return false; } }

    public override bool ReqireAuthorization { get { return true; } }

    protected override bool IsGetMethod
    {
      get { return false; }
    }

    public void SendLikedInfo(long codeHistoryId, Action<Exception> onError, Action onComplete, Dictionary<string, string> param = null)
    {
      // codeHistoryId fills the {0} slot; param stays null when the caller omits it.
      Download(
        string.Format(GetUrl(), codeHistoryId),
        param,
        null,
        onError,
        onComplete);
    }
  }
}
