/*
 * Declares two serializable records. OtherUserInformationForSqlite extends OtherUserInformation
 * with an account id and a page number. PhotonRoom stores an account, a field, a room name and an
 * exit time.
 */
namespace Selririx.Pocoran.Model
{
    using System;
    using Selririx.Pocoran.Util;
    using Selririx.Pocoran.Model;
    using Selririx.Pocoran.Utils;
    using Selririx.Pocoran.Managers;
    using Selririx.Framework;
    using UnityEngine;
    using JsonFx.Json;

    [Serializable]
    public class OtherUserInformationForSqlite : OtherUserInformation
    {
        public long userAccountId;
        public int pageNo;
    }

    [Serializable]
    public class PhotonRoom
    {
        public long userAccountId;
        public long fieldId;
        public string roomName;
        public DateTime exitAt;
    }
}
