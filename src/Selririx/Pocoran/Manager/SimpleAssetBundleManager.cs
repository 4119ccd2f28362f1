/*
 * Caches AssetBundleInfo objects by path. Load reuses a cached entry only when its hash check
 * passes and its load has finished. Otherwise it fetches fresh info from ServerMasterManager,
 * replaces the cache entry and loads that. Remove and Clear unload bundles before dropping their
 * entries.
 */
using UnityEngine;
using UniRx;
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using System.Collections.Generic;
using Selririx.Pocoran;
namespace Selririx.Pocoran.Manager
{
	public class SimpleAssetBundleManager : ApplicationMonoBehaviour<SimpleAssetBundleManager>
	{
		/// <summary>
		/// An entry is stored as soon as Load starts, so it can exist before its bundle has
		/// finished loading.
		/// </summary>
		Dictionary<string,AssetBundleInfo>  bundles=new Dictionary<string, AssetBundleInfo> ();

		void Start(){
	}

		// 指定したAssetBundleデータのUnload
		public void Remove(string path,bool unloadAllLoadedObjects = true){
			// The unload runs only for a known path. Dictionary.Remove on a missing key just
			// returns false.
			if (bundles.ContainsKey (path)) {
				bundles [path].UnloadAssetBundle (unloadAllLoadedObjects);
			}
			bundles.Remove (path);
		}

		// 保有するAssetBundleデータのUnload
		public void Clear(bool unloadAllLoadedObjects){
			foreach (var item in bundles) {
				item.Value.UnloadAssetBundle (unloadAllLoadedObjects);
			}
			bundles.Clear ();
		}

		/// <summary>
		/// </summary>
		/// <returns>The load.</returns>
		/// <param name="path">Path.</param>
		public System.IObservable<AssetBundle> Load(string path){

			if (HasBundleData (path)) {
				// ロード/アンロード情報②：指定した AssetBundle 情報はロード処理済み、ロード事象を発行して終了
				return bundles [path].Load();
			}
	
			// ロード/アンロード情報③：指定した AssetBundle 情報をロードして新規登録
			var info = ServerMasterManager.Instance.GetAssetBundleInfo(path);
			// A stale or still-loading entry for the same path is overwritten here.
			bundles[path] = info;

			return info.Load();
		}

		/// <summary>
		/// </summary>
		/// <returns>The bundle data.</returns>
		/// <param name="bundleKey">Bundle key.</param>
		public bool HasBundleData(string bundleKey){
			// All three checks must pass; a mismatched hash or an unfinished load makes Load fetch
			// again.
			if (bundles.ContainsKey (bundleKey) && bundles [bundleKey].CheckBundleHash() && bundles [bundleKey].IsLoadComplete()) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// </summary>
		/// <returns>The bundle info.</returns>
		/// <param name="bundleKey">Bundle key.</param>
		public AssetBundleInfo GetBundleInfo(string bundleKey){
			if (bundles.ContainsKey (bundleKey)) {
				return bundles [bundleKey];
			}
			return null;	
		}







    }
}
