/*
 * Immutable pair of a 2D center point and a scale factor, set only through the constructor.
 */
using UnityEngine;

namespace Selririx.Pocoran.Model
{
	public sealed class Scaling
	{
		public Vector2 Center { get; private set; }
		public float   Scale  { get; private set; }

		public Scaling(Vector2 center, float scale)
		{
			Center = center;
			Scale  = scale;
		}
	}
}
