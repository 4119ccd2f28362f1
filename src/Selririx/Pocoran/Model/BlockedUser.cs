/*
 * Holds the list of user ids the current user blocked.
 */
using System;
using System.Collections.Generic;

namespace Selririx.Pocoran.Model
{
	[Serializable]
	public class BlockedUser
	{
		public List<long> blockedUserIds;
	}
}
