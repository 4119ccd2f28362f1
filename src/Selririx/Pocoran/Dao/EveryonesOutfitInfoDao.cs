/*
 * Fetches, for one gacha series, other users' outfit samples as an array through an authorized
 * request made by the base class's Download.
 */
using System;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Util;
using UnityEngine;

namespace Selririx.Pocoran.Dao
{
  public class EveryonesOutfitInfoDao : DaoBase<EveryonesOutfitUserInfo[]>
  {
    protected override string ApiEndpointUrl
    {
      get { return "/api/users/@me/gacha/{0}/outfit-samples"; }
    }

    public override bool IsDummy { get { return false; } }

    public override bool ReqireAuthorization { get { return true; } }

    public void GetInfo(long gachaSeriesId, Action<EveryonesOutfitUserInfo[]> onNext, Action<Exception> onError, Action onComplete)
    {
      // string.Format puts the series id into the {0} slot, so series 12 yields a path ending in
      // /gacha/12/outfit-samples; no parameters are passed.
      Download(
        string.Format(GetUrl(), gachaSeriesId),
        null,
        onNext,
        onError,
        onComplete);
    }
  }
}
