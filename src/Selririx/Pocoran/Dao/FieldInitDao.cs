/*
 * Sends an authorized POST for one field's initialization data, with the field id formatted into
 * the endpoint path and an empty parameter dictionary.
 */
using System;
using System.Collections.Generic;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Dao;

namespace Selririx.Pocoran.Dao
{
    /// <summary>
    /// 乱数の初期化情報を取得する
    /// </summary>
    public class FieldInitDao : DaoBase<FieldInitInfoResult>
    {
        protected override string ApiEndpointUrl
        {
            get
            {
                return "/api/v2/users/@me/field/{0}";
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
        /// 乱数の初期化情報を取得する
        /// </summary>
        public void GetInitInfo(long fieldId, Action<FieldInitInfoResult> onNext, Action<Exception> onError, Action onComplete = null)
        {
            // string.Format fills the {0} in the URL returned by GetUrl; for example, fieldId 12
            // gives .../field/12. The parameter dictionary passed is empty.
            Download(string.Format(GetUrl(), fieldId), new Dictionary<string, string>(), onNext, onError, onComplete);
        }
    }
}
