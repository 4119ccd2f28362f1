/*
 * Serializable tutorial finger entry holding an id, sprite name and two flip flags, each read
 * through a property over its public field.
 */
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;
using System;
using UnityEngine;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// チュートリアルの指情報
	/// </summary>
	[System.Serializable]
	public class FingerInfoModel
	{
		public long fingerId;
		public string spriteName;
		public bool flipX;
		public bool flipY;

		public long FingerId { get { return fingerId; } }
		public string SpriteName { get { return spriteName; } }
		public bool FlipX { get { return flipX; } }
		public bool FlipY { get { return flipY; } }
	}
}
