/*
 * Integer grid position with arithmetic, equality, and conversions to world space through
 * IsometricUtil. The two IsometricToIsometric overloads keep the same world point and re-express
 * it either at another height or over a fixed floor cell.
 */
using System;
using UnityEngine;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Models
{
	/// <summary>
	/// アイソメトリックのマス目の位置(x, y は床のマス、z は高さ)
	/// </summary>
	[Serializable]
	public struct IsometricPosition : IEquatable<IsometricPosition>
	{
		public int x;
		public int y;
		public int z;

		public static readonly IsometricPosition zero = new IsometricPosition(0, 0, 0);

		public IsometricPosition(int x, int y, int z = 0)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		/// <summary>ワールド座標</summary>
		public Vector3 IsometricToWorldPoint()
		{
			return IsometricUtil.IsometricToWorldPoint(this);
		}

		/// <summary>画面上の同じ点を高さ z で見た位置</summary>
		public IsometricPosition IsometricToIsometric(int z)
		{
			return IsometricUtil.WorldToIsometricPoint(IsometricToWorldPoint(), z);
		}

		/// <summary>画面上の同じ高さの点を、床のマスを basePosition に固定して上下させた位置</summary>
		public IsometricPosition IsometricToIsometric(IsometricPosition basePosition)
		{
			Vector3 world = IsometricToWorldPoint();
			Vector3 floor = IsometricUtil.IsometricToWorldPoint(new IsometricPosition(basePosition.x, basePosition.y, 0));
			// Height is the world vertical gap above the floor cell, divided by one level's height
			// and rounded; for example, a gap of 2.6 levels gives z = 3.
			int height = Mathf.RoundToInt((world.y - floor.y) / IsometricUtil.Height);
			return new IsometricPosition(basePosition.x, basePosition.y, height);
		}

		/// <summary>原点からの距離(位置の差に使い、マス目の間の距離を出す)</summary>
		public float Distance
		{
			// Euclidean length that counts z the same as x and y; for example, (3, 4, 0) gives 5.
			get { return Mathf.Sqrt(x * x + y * y + z * z); }
		}

		/// <summary>床の平面(x, y)での原点からの距離</summary>
		public float PlaneDistance
		{
			// Ignores z, so (3, 4, 7) also gives 5.
			get { return Mathf.Sqrt(x * x + y * y); }
		}

		public static IsometricPosition operator +(IsometricPosition a, IsometricPosition b)
		{
			return new IsometricPosition(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static IsometricPosition operator -(IsometricPosition a, IsometricPosition b)
		{
			return new IsometricPosition(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		/// <summary>実数で割った位置(中点などに使う)</summary>
		public static Vector3 operator /(IsometricPosition a, float d)
		{
			// Returns a Vector3 because the result need not fall on a whole cell; for example, (3,
			// 1, 0) / 2 gives (1.5, 0.5, 0).
			return new Vector3(a.x / d, a.y / d, a.z / d);
		}

		public static bool operator ==(IsometricPosition a, IsometricPosition b)
		{
			return a.x == b.x && a.y == b.y && a.z == b.z;
		}

		public static bool operator !=(IsometricPosition a, IsometricPosition b)
		{
			return !(a == b);
		}

		public bool Equals(IsometricPosition other)
		{
			return this == other;
		}

		public override bool Equals(object obj)
		{
			// A boxed value of any other type, or null, is not equal.
			return obj is IsometricPosition && this == (IsometricPosition)obj;
		}

		public override int GetHashCode()
		{
			// Mixes the three fields with the multiplier 397, so positions that compare equal with
			// == also hash alike.
			return (x * 397 ^ y) * 397 ^ z;
		}

		public override string ToString()
		{
			return "(" + x + ", " + y + ", " + z + ")";
		}
	}
}
