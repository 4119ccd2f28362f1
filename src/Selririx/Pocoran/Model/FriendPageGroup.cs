/*
 * One page of friend statuses with total and page; friendStatus carries Ignore, so the SQLite
 * mapping leaves it out as a column.
 */
using Selririx.Pocoran.Utils;
using SQLite4Unity3d;
using System;

namespace Selririx.Pocoran.Model
{
    [System.Serializable]
    public class FriendPageGroup : RecordBase
    {
        public int total;
        public int page;
        [Ignore]
        public OtherUserInformationForSqlite[] friendStatus;
    }
}
