/*
 * Declares an authorized GET for the user's greetings, returning an array. It adds no request
 * method of its own and turns the retry popup off.
 */
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Models;
using UnityEngine;

namespace Selririx.Pocoran.Dao
{
  public class GreetingDao : DaoBase<Greeting[]>
  {
    protected override string ApiEndpointUrl
    {
      get { return "/api/users/@me/greetings"; }
    }

    public override bool ReqireAuthorization { get { return true; } }

    protected override bool IsGetMethod { get { return true; } }

    protected override bool IsShowRetryPopup
    {
      get { return false; }
    }
  }
}
