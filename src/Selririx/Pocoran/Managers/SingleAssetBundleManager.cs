/*
 * Loads a bundle through the shared AssetBundleManager, extracts the asset named by the path's
 * prefix, then calls SetMinStatus on the path; progress queries pass straight through.
 */
using System;
using System.Linq;
using UniRx;
using Selririx.Framework;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Manager;

namespace Selririx.Pocoran.Managers
{
	public class SingleAssetBundleManager : SingletonMonoBehaviour<SingleAssetBundleManager>
	{
		public IObservable<T> Load<T>(string path , bool isSyncLoadIfPossible = false) where T : UnityEngine.Object
		{
			// "chara_01" yields "chara"; a path without "_" makes LastIndexOf return -1 and
			// Substring throw.
			var file = path.Substring(0, path.LastIndexOf("_"));
			return SingletonMonoBehaviour<AssetBundleManager>.Instance.Load (path, isSyncLoadIfPossible)
					.Select(a =>
					{
						var result = a.GetFile<T>(file);
						ApplicationMonoBehaviour<AssetBundleStorage>.Instance.SetMinStatus(path);
						return result;
					});
		}

		public float GetProgress(string path)
		{
			return SingletonMonoBehaviour<AssetBundleManager>.Instance.GetProgress(path);
		}

		public bool IsLoaded(string path)
		{
			return GetProgress(path) == 1f;
		}
	}
}
