/*
 * Fetches one user's rooms in one territory as an array, adding a Download overload that takes
 * ids.
 */
using System;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Dao
{
  public class OtherUserRoomDao : DaoBase<UserRoom[]>
  {
    protected override string ApiEndpointUrl
    {
      get { return "/api/users/{0}/rooms/{1}"; }
    }

    public override bool IsDummy { get { return false; } }

    public override bool ReqireAuthorization { get { return true; } }

    public void Download(long userId, long territoryId,
                         Action<UserRoom[]> onNext, Action<Exception> onError)
    {
      // Both ids become text for the two slots: user 7 and territory 3 give /api/users/7/rooms/3.
      // The call below resolves to the base Download that takes a URL string.
      var url = string.Format(GetUrl(), userId.ToString(), territoryId.ToString());
      Download(url, onNext, onError);
    }
  }
}
