/*
 * Describes the authorized request that returns the current user's ("@me") presents as a
 * UserPresent array, through the base DAO, from one fixed endpoint path.
 */
namespace Selririx.Pocoran.Dao
{
  using Selririx.Pocoran.Models;
  
  /// <summary>
  /// ユーザプレゼントのDA
  /// 特記無き場合GETでAPI叩く感じで
  /// </summary>
  public class UserPresentDao : DaoBase<UserPresent[]>
  {
    public UserPresentDao()
    {

    }
    protected override string ApiEndpointUrl
    {
      // string.Format with no arguments returns the path unchanged; no values are inserted into
      // it.
      get { return string.Format("/api/users/@me/presents"); }
    }
    public override bool ReqireAuthorization
    {
      get { return true; }
    }
  }
}
