/*
 * Sends a greeting to a friend, given by user id, as a POST from either the field or the room.
 */
using System;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Models;
using UnityEngine;

namespace Selririx.Pocoran.Dao
{
  public class GreetingResultDao : DaoBase<GreetingResponse>
  {
    protected override string ApiEndpointUrl
    {
      get { return "/api/users/@me/friends/{0}/greet/{1}"; }
    }

    protected override bool IsGetMethod { get { return false; } }

    public override bool ReqireAuthorization { get { return true; } }

    public void GreetAtField(long userId , Action<GreetingResponse> onNext, Action<Exception> onError, Action onComplete)
    {
      // The user id fills {0} and the place fills {1}, so user 42 greeted in the field goes to
      // /api/users/@me/friends/42/greet/field.
      Download(
        string.Format(GetUrl(), userId, "field"),
        null,
        onNext,
        onError,
        onComplete);
    }

    public void GreetAtRoom(long userId , Action<GreetingResponse> onNext, Action<Exception> onError, Action onComplete)
    {
      // Same request as GreetAtField; only the segment differs, room instead of field.
      Download(
        string.Format(GetUrl(), userId, "room"),
        null,
        onNext,
        onError,
        onComplete);
    }
  }
}
