/*
 * Data record for one user activity: actor, kind, time, donated item id and message.
 */
using System;

namespace Selririx.Pocoran.Model
{
	public class Activity
	{
		public long actorId { get; set; }
		public string activityKind { get; set; }
		public DateTime actedAt { get; set; }
		public long donatedItemId { get; set; }
		public string message { get; set; }
	}
}
