/*
 * Looks up obstacle master data by name. The first GetData call builds a name-keyed dictionary
 * from the inherited datas list and caches it, and later calls reuse that cache. GetMapData builds
 * a fresh dictionary each time it is called.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Selririx.Pocoran.Models
{
    public class OutingObstacleMaster : ListingScriptableObject<OutingObstacleMasterData>
	{
		Dictionary<string,OutingObstacleMasterData> map;

		/// <summary>
		/// データ取得
		/// </summary>
		/// <returns>The data.</returns>
		/// <param name="fileName">File name.</param>
		public OutingObstacleMasterData GetData (string fileName)
		{
			// The map is built only once, so entries added to datas afterwards are not visible to
			// GetData.
			map = map ?? GetMapData ();

			if (map == null)
			{
				Debug.LogError ("Data Not Found!");
				return null;
			}

			if (!map.ContainsKey (fileName))
			{
				// An unknown name returns null without logging anything.
				return null;
			}

			return map [fileName];
		}

		/// <summary>
		/// データをDictionary形式で取得
		/// </summary>
		/// <returns>The map data.</returns>
		public Dictionary<string,OutingObstacleMasterData> GetMapData ()
		{
			var ret = new Dictionary<string,OutingObstacleMasterData> ();

			foreach (var data in datas)
			{
				// A later entry with the same name overwrites an earlier one, so the last
				// duplicate wins.
				ret[data.name] = data;
			}

			return ret;
		}
	}

	/// <summary>
	/// Outingに存在する障害物情報
	/// </summary>
	[Serializable]
	public class OutingObstacleMasterData
	{
		public string name;
	    public bool isAnimation;
	    public string bundleKey;
	    public TerritoryModel territoryData;
	}
}
