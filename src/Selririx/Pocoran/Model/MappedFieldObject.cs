/*
 * Plain record for an object mapped onto a field, holding its ids, coordinates, rotation,
 * appearance settings, timestamps and requirements.
 */
using UnityEngine;
using System;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Model
{
	public class MappedFieldObject
	{
		public long mappedFieldObjectId;
		public long fieldObjectId;
		public long fieldObjectInstanceId;
		public bool isRandomLocation;
		public float x;
		public float y;
		public float z;
		public int rotation;
		public OutfitRequirement outfitRequirement;
		public double chanceToAppear;
		public float appearingDuration;
		public DateTime now;
		public DateTime lastActionedAt;
		public DateTime recastAt;
		public RequiredEventPoint requiredEventPoint;

		/// <summary>
		/// Position drops z and builds a Vector3 from x and y with z set to 0.
		/// </summary>
		public Vector3 position
		{
			get { return new Vector3(x, y, 0f); }
		}

		public bool HasChanceToAppear()
		{
			// Zero means no chance is set; any nonzero value, negative included, returns true.
			return chanceToAppear != 0;
		}

		public bool HasAppearingDuration()
		{
			return appearingDuration != 0;
		}

		/// <summary>
		/// The text lists ids, coordinates, rotation and recastAt, leaving the other fields out.
		/// </summary>
		public override string ToString ()
		{
			return string.Format ("[MappedFieldObject: fieldObjectId={0}, fieldObjectInstanceId={1}, x={2}, y={3}, z={4}, rotation={5}, recastAt={6}]", fieldObjectId, fieldObjectInstanceId, x, y, z, rotation, recastAt);
		}
	}
}
