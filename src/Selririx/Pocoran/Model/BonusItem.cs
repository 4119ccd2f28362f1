/*
 * Describes one bonus reward by kind, item id and point; each Is property compares kind to one
 * exact, case-sensitive string such as "item".
 */
using System;

namespace Selririx.Pocoran.Model
{
	[Serializable]
	public class BonusItem
	{
	    public string kind;
		public long itemId;
		public long point;

	    public bool IsItem { get { return kind == "item"; } }
		public bool IsDiamond { get { return kind == "diamond"; } }
		public bool IsCandy { get { return kind == "candy"; } }
	    public bool IsTicket { get { return "ticket".Equals(kind); } }
		public bool IsAvatarItem { get { return "avatar".Equals(kind); } }
		public bool IsInterior { get { return "interior".Equals(kind); } }
    }
}
