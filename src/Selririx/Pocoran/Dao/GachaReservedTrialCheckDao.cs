/*
 * Asks the server for an already reserved trial gacha result and passes the response straight to
 * the caller.
 */
using System;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Dao
{
  /// <summary>
  /// 予約済みのお試しガチャ結果を返却するdao
  /// </summary>
  public class GachaReservedTrialCheckDao : DaoBase<GachaReservedTrialResultResponse>
  {
    protected override string ApiEndpointUrl
    {
      get { return "/api/users/@me/gacha/trial"; }
    }

    public override bool ReqireAuthorization { get { return true; } }

    public void Request(Action<GachaReservedTrialResultResponse> onNext, Action<Exception> onError, Action onComplete, Func<bool> term)
    {

      // The wrapper checks onNext before calling it, so callers may pass null. term goes to
      // Download unchanged.
      Action < GachaReservedTrialResultResponse > callback = result =>
      {
        if(onNext != null)
        {
          onNext(result);
        }
      };

      Download(callback, onError, onComplete, term);
    }
  }
}
