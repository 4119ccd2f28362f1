/*
 * Reads the user's new-announcement status with an authorized request, using the base defaults for
 * GET and URL, and tells the request manager not to show a retry popup.
 */
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Dao
{
    public class AnnouncementStatusDao : DaoBase<AnnouncementStatus>
    {
        override protected string ApiEndpointUrl
        {
            get { return "/api/users/@me/announcement/new-status"; }
        }

        override public bool ReqireAuthorization
        {
            get
            {
                return true;
            }
        }
        protected override bool IsShowRetryPopup
        {
            get
            {
                return false;
            }
        }
    }
}
