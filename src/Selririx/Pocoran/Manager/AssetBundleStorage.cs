/*
 * Caches loaded AssetBundles by id so they can be looked up instead of loaded again. Remove and
 * SetMinStatus drop a bundle and unload it, but they never drop ids marked with AddExcept.
 */
using System.Collections.Generic;
using Selririx.Framework;
using UnityEngine;

namespace Selririx.Pocoran.Manager
{
	/// <summary>
	/// 読み込んだAssetBundleを使い回すために持っておく
	/// </summary>
	public class AssetBundleStorage : ApplicationMonoBehaviour<AssetBundleStorage>
	{
		private readonly Dictionary<string, AssetBundle> bundles = new Dictionary<string, AssetBundle>();
		/// <summary>
		/// 解放しないAssetBundle
		/// </summary>
		private readonly HashSet<string> excepts = new HashSet<string>();

		public void Add(string bundleId, AssetBundle bundle)
		{
			// Replaces any bundle already stored under the same id, without unloading the old one.
			bundles[bundleId] = bundle;
		}

		public AssetBundle Get(string bundleId)
		{
			AssetBundle bundle;
			return bundles.TryGetValue(bundleId, out bundle) ? bundle : null;
		}

		public bool Has(string bundleId)
		{
			return bundles.ContainsKey(bundleId);
		}

		public void AddExcept(string bundleId)
		{
			excepts.Add(bundleId);
		}

		/// <summary>
		/// 手放す(解放しない指定のものは残す)
		/// </summary>
		public void Remove(string bundleId, bool unloadAllLoadedObjects)
		{
			AssetBundle bundle;
			// An excepted or unknown id returns without any change.
			if (excepts.Contains(bundleId) || !bundles.TryGetValue(bundleId, out bundle))
			{
				return;
			}
			bundles.Remove(bundleId);
			if (bundle != null)
			{
				bundle.Unload(unloadAllLoadedObjects);
			}
		}

		/// <summary>
		/// 取り出した中身だけ残し、AssetBundle本体は手放す
		/// </summary>
		public void SetMinStatus(string bundleId)
		{
			// Unload(false) keeps the objects already taken from the bundle and frees only the
			// bundle itself.
			Remove(bundleId, false);
		}
	}
}
