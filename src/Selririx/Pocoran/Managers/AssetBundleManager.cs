/*
 * Loads asset bundles described by the server master and records which bundle ids have finished
 * loading. Load looks up the bundle info, hands the actual load to that info, and adds the id to
 * the complete list when the observable emits. GetProgress reports 1 for any recorded id.
 * Unloading removes the id, so progress falls back to the bundle's own value.
 */
using System;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Model;
using UniRx;

namespace Selririx.Pocoran.Managers
{
	/// <summary>
	/// サーバーマスタのAssetBundle情報からAssetBundleを読み込む
	/// </summary>
	public class AssetBundleManager : SingletonMonoBehaviour<AssetBundleManager>
	{
		/// <summary>
		/// 読み込みが終わったAssetBundle
		/// </summary>
		public List<string> complete = new List<string>();

		public IObservable<AssetBundleInfo> Load(string bundleId, bool isSyncLoadIfPossible = false)
		{
			AssetBundleInfo info = ServerMasterManager.Instance.GetAssetBundleInfo(bundleId);
			if (info == null)
			{
				// An unknown id is reported as an error through the observable instead of being
				// thrown at the call site.
				return Observable.Throw<AssetBundleInfo>(new ArgumentException("AssetBundle not found: " + bundleId));
			}
			return info.Load().Select(bundle =>
			{
				// This check keeps the list free of duplicates when the same bundle is loaded more
				// than once.
				if (!complete.Contains(bundleId))
				{
					complete.Add(bundleId);
				}
				return info;
			});
		}

		public AssetBundleInfo GetBundleInfo(string bundleId)
		{
			return ServerMasterManager.Instance.GetAssetBundleInfo(bundleId);
		}

		public float GetProgress(string bundleId)
		{
			if (complete.Contains(bundleId))
			{
				return 1f;
			}
			AssetBundleInfo info = GetBundleInfo(bundleId);
			return info == null ? 0f : info.GetProgress();
		}

		public void UnloadAssetBundle(string bundleId, bool unloadAllLoadedObjects = true)
		{
			AssetBundleInfo info = GetBundleInfo(bundleId);
			if (info != null)
			{
				info.UnloadAssetBundle(unloadAllLoadedObjects);
			}
			complete.Remove(bundleId);
		}

		public void Remove(string bundleId)
		{
			UnloadAssetBundle(bundleId, true);
		}
	}
}
