/*
 * Serializable raid boss record whose GetPath converts the moving path entries into Vector3
 * points, keeping their order.
 */
using System;
using UnityEngine;

namespace Selririx.Pocoran.Model
{
	[Serializable]
	public class RaidBoss
	{
		public long instanceId;
		public string bundleId;
		public MovingPath[] movingPath;
		public long countToAchieve;
		public DateTime appearingAt;
		public DateTime disappearingAt;
		public float pollingSpan;

		public Vector3[] GetPath()
		{
			// One point per entry, so an empty movingPath yields an empty array.
			Vector3[] pathes = new Vector3[movingPath.Length];

			for (int i = 0; i < pathes.Length; i++)
			{
				MovingPath path = movingPath [i];
				pathes [i] = new Vector3 (path.x, path.y, path.z);
			}

			return pathes;
		}
	}
}
