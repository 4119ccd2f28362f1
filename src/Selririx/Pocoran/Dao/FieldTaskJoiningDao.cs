/*
 * Posts an authorized join request for one field task, with the task code formatted into the path.
 */
using System;
using System.Collections.Generic;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Dao
{
    /// <summary>
    /// ライブクエストの参戦
    /// </summary>
    public class FieldTaskJoiningDao : DaoBase<FieldTaskJoiningResponse>
    {
        protected override string ApiEndpointUrl
        {
            get
            {
                return "/api/users/@me/field-tasks/{0}/join";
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
        /// ライブクエストを参加する
        /// </summary>
        public void GetResult(long taskCode, Action<FieldTaskJoiningResponse> onNext, Action<Exception> onError, Action onComplete)
        {
            var param = new Dictionary<string, string>();
            // For example, taskCode 3 gives .../field-tasks/3/join. The parameter dictionary stays
            // empty.
            Download(string.Format(GetUrl(), taskCode), param, onNext, onError, onComplete);
        }

    }
}
