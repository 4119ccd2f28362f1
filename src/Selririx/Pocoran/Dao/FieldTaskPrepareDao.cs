/*
 * Sends an authorized prepare request for one field object through a single private static
 * instance. Callers use the static Send, which forwards to that instance, and the object id is
 * formatted into the endpoint path.
 */
using System;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Dao
{
    /// <summary>
    /// Dao for Field task prepare
    /// </summary>
    public class FieldTaskPrepareDao : DaoBase<FieldTaskPrepareResponse>
    {
        /// <summary>
        /// Private, so Send is the only entry point and every prepare request goes through this one
        /// object.
        /// </summary>
        private static readonly FieldTaskPrepareDao Instance = new FieldTaskPrepareDao();
        protected override string ApiEndpointUrl
        {
            get
            {
                return "/api/users/@me/field-objects/{0}/prepare";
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
        /// Send prepare request
        /// </summary>
        /// <param name="fieldObjectInstanceId">Instance id of field objects</param>
        /// <param name="onNext">On response ok</param>
        /// <param name="onError">On error</param>
        public static void Send(long fieldObjectInstanceId, Action<FieldTaskPrepareResponse> onNext = null, Action<Exception> onError = null)
        {
            Instance.SendRequest(fieldObjectInstanceId, onNext, onError);
        }

        private void SendRequest(long fieldObjectInstanceId, Action<FieldTaskPrepareResponse> onNext = null, Action<Exception> onError = null)
        {
            // Unlike the sibling DAOs, this call passes no parameter dictionary and no completion
            // callback. For example, id 9 gives .../field-objects/9/prepare.
            Download(string.Format(GetUrl(), fieldObjectInstanceId), onNext, onError);
        }
    }
}
