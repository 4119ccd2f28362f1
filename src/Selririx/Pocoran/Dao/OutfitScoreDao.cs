/*
 * Requests the user's outfit score as a POST with an empty parameter set; onError and onComplete
 * may be left out.
 */
using System;
using System.Collections.Generic;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Dao
{
  public class OutfitScoreDao : DaoBase<OutfitScoreResponse>
  {
    protected override string ApiEndpointUrl
    {
      get { return "/api/users/@me/outfit-score"; }
    }

    public override bool ReqireAuthorization { get { return true; } }

    protected override bool IsGetMethod
    {
      get { return false; }
    }

    public void Request(Action<OutfitScoreResponse> onNext, Action<Exception> onError = null, Action onComplete = null)
    {
      Dictionary<string, string> param = new Dictionary<string, string>();
      // string.Format given only a format string returns it unchanged when it holds no
      // placeholders.
      Download(string.Format(GetUrl()), param, onNext, onError, onComplete);
    }
  }
}
