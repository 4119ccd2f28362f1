/*
 * Lists visits with GET requests: unconfirmed or all visits to the signed-in user, or all visits
 * to another user.
 */
using System;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Models;
using UnityEngine;

namespace Selririx.Pocoran.Dao
{
  public class UserVisitDao : DaoBase<UserVisit[]>
  {
    protected override string ApiEndpointUrl
    {
      get { return "/api/users/@me/visits"; }
    }

    public override bool ReqireAuthorization { get { return true; } }

    protected override bool IsGetMethod { get { return true; } }

    public void GetUnconfirmedVisitor(Action<UserVisit[]> onNext)
    {
      // Joins the GlobalSettings base and the raw ApiEndpointUrl instead of calling GetUrl, then
      // adds /unconfirmed.
      var apiUrl = GlobalSettings.ApiEndPointUrl + ApiEndpointUrl + "/unconfirmed";
      Download(apiUrl, onNext);
    }

    public void GetVisitor(Action<UserVisit[]> onNext)
    {
      var apiUrl = GlobalSettings.ApiEndPointUrl + ApiEndpointUrl + "/all";
      Download(apiUrl, onNext);
    }

    public void GetOtherVisitor(long userId, Action<UserVisit[]> onNext, Action<Exception> onError)
    {
      // Replacing @me swaps in the other user's id, so userId 42 gives /api/users/42/visits/all
      // after the base address.
      var apiUrl = GlobalSettings.ApiEndPointUrl + ApiEndpointUrl.Replace("@me" , userId.ToString()) + "/all";
      Download(apiUrl, onNext, onError);
    }
  }
}
