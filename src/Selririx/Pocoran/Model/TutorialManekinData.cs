/*
 * Carries tutorial outfit data, a texture and its raw bytes, with SAVE_KEY as a fixed key string.
 */
using System;
using Selririx.Pocoran.Models;
using UnityEngine;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// Tutorial manekin data.
	/// </summary>
	[Serializable]
	public class TutorialManekinData {
		public static readonly string SAVE_KEY = "tutorialManekinData";

		public UserOutfit outfit;
		public UserDefaultOutfit defaultOutfit;

		/// <summary>
		/// 着せ替え画像
		/// </summary>
		public Texture2D manekinTexture;

		/// <summary>
		/// 着せ替え画像バイナリ
		/// </summary>
		[HideInInspector]
		public byte[] binary;

		public byte[] GetBinary() {
			// A null array is replaced by an empty one, so callers never receive null; an array
			// that is already empty is also swapped for a new empty array.
			if (binary == null || binary.Length == 0) {
				binary = new byte[]{};
			}
			return binary;
		}
	}
}
