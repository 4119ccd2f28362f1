/*
 * Declares the authorised endpoint for the signed-in user's cache list, parsed as LocalCache
 * entries; DaoBase's download API makes the request.
 */
using Selririx.Pocoran.Common;

namespace Selririx.Pocoran
{
    namespace Dao
    {
        public class UserCacheDao : DaoBase<Pocoran.Model.LocalCache[]>
        {
            protected override string ApiEndpointUrl
            {
                get
                {
                    return "/api/users/@me";
                }
            }


            public override bool ReqireAuthorization
            {
                get
                {
                    return true;
                }
            }
        }
    }
}
