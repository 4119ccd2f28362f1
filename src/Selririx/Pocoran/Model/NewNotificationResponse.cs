/*
 * Holds per-area new notification flags as booleans on a RecordBase subclass, and
 * NicknameCheckResponse carries the list of reason strings returned by a nickname check.
 */
using System;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Utils;


namespace Selririx.Pocoran.Model
{
    /// <summary>
    /// 新着通知のモデル
    /// </summary>
    public class NewNotificationResponse : RecordBase
    {
        public bool room;
        public bool garden;
        public bool present;
        public bool friend;
        public bool friendStatus;
        public bool friendReceiveStatus;
        public bool friendActivityStatus;
        public bool news;
        public bool outfitAlbum;
        public bool stamp;
    }
    /// <summary>
    /// ニックネーム禁則処理用モデル
    /// </summary>
    [Serializable]
    public class NicknameCheckResponse
    {
        public System.Collections.Generic.List<string> reason;
    }
}
