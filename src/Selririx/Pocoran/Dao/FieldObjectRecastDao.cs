/*
 * Posts an authorized recast request for one field object instance. The instance id goes into the
 * path, and no parameters are added.
 */
using System;
using System.Collections.Generic;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Dao
{
    /// <summary>
    /// Dao for Requesting recast result
    /// </summary>
    public class FieldObjectRecastDao : DaoBase<FieldObjectRecastResponse>
    {
        protected override string ApiEndpointUrl
        {
            get
            {
                return "/api/users/@me/field-objects/{0}/recast";
            }
        }

        protected override bool IsGetMethod
        {
            get
            {
                return false;
            }
        }

        public override bool ReqireAuthorization
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// スポットの入手結果を取得する
        /// </summary>
        public void GetResult(long instanceId, Action<FieldObjectRecastResponse> onNext, Action<Exception> onError, Action onComplete)
        {
            var param = new Dictionary<string, string>();
            // For example, instanceId 5 gives .../field-objects/5/recast. The result, the error
            // and the completion all go to the caller's callbacks.
            Download(string.Format(GetUrl(), instanceId), param, onNext, onError, onComplete);
        }
    }
}
