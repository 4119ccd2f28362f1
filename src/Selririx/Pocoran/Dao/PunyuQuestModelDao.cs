/*
 * Declares an authorized endpoint for the user's punyu-quest model, with no request method of its
 * own.
 */
using Selririx.Pocoran.Models;
using UnityEngine;
namespace Selririx.Pocoran.Dao
{
  public class PunyuQuestModelDao : DaoBase<PunyuQuestModel>
  {
    protected override string ApiEndpointUrl
    {
      // string.Format has no arguments here and returns the path unchanged.
      get { return string.Format("/api/users/@me/punyu-quest"); }
    }

    /// <summary>
    /// オーバーライド。認証を必要とする。
    /// </summary>
    public override bool ReqireAuthorization { get { return true; } }
  }
}
