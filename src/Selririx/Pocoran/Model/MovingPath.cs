/*
 * Serializable x, y, z coordinates of one point on a movement path.
 */
using System;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// レイドボスが移動する経路の1点
	/// </summary>
	[Serializable]
	public class MovingPath
	{
		public float x;
		public float y;
		public float z;
	}
}
