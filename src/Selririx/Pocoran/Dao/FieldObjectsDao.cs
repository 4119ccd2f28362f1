/*
 * Posts an authorized request for a field's objects and sends the current Photon room name as a
 * parameter. Each call first stores its isInsertFirst argument on the instance, and the
 * IsInsertFirst override returns that value to the base class.
 */
using System;
using System.Collections.Generic;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Dao
{
    /// <summary>
    /// 未取得のObjectの取得.
    /// </summary>
    public class FieldObjectsDao : DaoBase<FieldObjectInfo>
    {
        protected override string ApiEndpointUrl
        {
            get
            {
                return "/api/users/@me/field/{0}/objects";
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
        /// Defaults to false and keeps the value from the most recent GetObjects call.
        /// </summary>
        private bool isInsertFirst;
        protected override bool IsInsertFirst
        {
            get { return isInsertFirst; }
        }

        /// <summary>
        /// 未取得のObjectを送る
        /// </summary>
        public void GetObjects(long fieldId, Action<FieldObjectInfo> onNext, Action<Exception> onError, Action onComplete, bool isInsertFirst = false)
        {
            this.isInsertFirst = isInsertFirst;
            var param = new Dictionary<string, string>();
            // PhotonNetwork.room is read directly, so the client must be in a room when this is
            // called.
            param.Add("photonRoomName", PhotonNetwork.room.name);
            Download(string.Format(GetUrl(), fieldId), param, onNext, onError, onComplete);
        }
    }
}
