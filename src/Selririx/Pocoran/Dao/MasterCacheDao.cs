/*
 * Declares the master cache endpoint, which needs no authorization and is parsed as an array of
 * LocalCache. It adds no methods, so DaoBase's download API makes the request.
 */
using Selririx.Pocoran.Common;
using Selririx.Framework;

namespace Selririx.Pocoran
{
    namespace Dao
    {
        /// <summary>
        /// ローカルキャッシュの取得に使用するDao
        /// </summary>
        public class MasterCacheDao : DaoBase<Pocoran.Model.LocalCache[]>
        {
            protected override string ApiEndpointUrl
            {
                get
                {
                    return "/api/caches";
                }
            }


            public override bool ReqireAuthorization
            {
                get
                {
                    return false;
                }
            }
        }
    }
}
