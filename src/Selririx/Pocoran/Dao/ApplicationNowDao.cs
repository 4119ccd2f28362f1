/*
 * Fetches the current application state with a GET; authorization is requested only when
 * Models.UserSettings.CreatedUser() returns true at the moment the request is queued.
 */
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Dao
{
    public class ApplicationNowDao : DaoBase<ApplicationNowResponse>
    {
        override protected string ApiEndpointUrl
        {
            get { return "/api/application/now"; }
        }

        override public bool IsDummy
        {
            get { return false; }
        }

        override protected bool IsGetMethod
        {
            get { return true; }
        }

        override public bool ReqireAuthorization
        {
            get{ return Models.UserSettings.CreatedUser(); }
        }
    }
}
