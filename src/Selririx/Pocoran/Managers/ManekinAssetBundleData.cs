/*
 * Holds one avatar item's textures keyed by texture name, plus the distinct layer ids those
 * textures fill.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Selririx.Pocoran.Managers
{
	/// <summary>
	/// アバターアイテム1つ分の画像(パーツ名ごと)と、それが占めるレイヤー
	/// </summary>
	public class ManekinAssetBundleData
	{
		public long itemId;
		public List<long> layers = new List<long>();
		public Dictionary<string, Texture2D> map = new Dictionary<string, Texture2D>();
	}
}
