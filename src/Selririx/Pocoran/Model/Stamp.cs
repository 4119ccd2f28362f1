/*
 * Serializable stamp master entry holding its id, name and asset bundle id.
 */
using System;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// スタンプのマスタ
	/// </summary>
	[Serializable]
	public class Stamp
	{
		public long id;
		public string name;
		public string bundleId;
	}
}
