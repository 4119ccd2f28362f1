/*
 * Posts an authorized start request for one field object instance, with the instance id formatted
 * into the path and an empty parameter dictionary.
 */
using System;
using System.Collections.Generic;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Dao
{
    /// <summary>
    /// ライブクエストの開始
    /// </summary>
    public class FieldTaskStartingDao : DaoBase<FieldTaskStartingResponse>
    {
        protected override string ApiEndpointUrl
        {
            get
            {
                return "/api/users/@me/field-objects/{0}/start";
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
        /// フィールドタスクを開始する
        /// </summary>
        public void GetResult(long fieldObjectInstanceId, Action<FieldTaskStartingResponse> onNext, Action<Exception> onError, Action onComplete)
        {
            var param = new Dictionary<string, string>();
            // For example, id 21 gives .../field-objects/21/start.
            Download(string.Format(GetUrl(), fieldObjectInstanceId), param, onNext, onError, onComplete);

        }

    }
}
