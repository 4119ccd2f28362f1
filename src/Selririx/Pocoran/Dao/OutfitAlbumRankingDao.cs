/*
 * Requests one page of the outfit album ranking as a POST whose only parameter is the page number.
 */
using System;
using System.Collections.Generic;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Dao
{
  public class OutfitAlbumRankingDao : DaoBase<OutfitAlbumRankingInfo>
  {
    #region Property
    /// <summary>
    /// Apiurl
    /// </summary>
    protected override string ApiEndpointUrl
    {
      get { return "/api/users/@me/outfit-album/ranking"; }
    }

    /// <summary>
    /// Override
    /// </summary>
    public override bool ReqireAuthorization { get { return true; } }

    protected override bool IsGetMethod
    {
      get { return false; }
    }
    #endregion

    #region kVoid
    public void GetInfo(long page, Action<OutfitAlbumRankingInfo> onNext, Action<Exception> onError, Action onComplete)
    {
      Dictionary<string, string> param = new Dictionary<string, string>();
      // The page goes in the parameters, not the URL: page 3 is sent as the string "3" under the
      // key page.
      param.Add("page", page.ToString());
      Download(GetUrl(), param, onNext, onError, onComplete);
    }
    #endregion
  }
}
