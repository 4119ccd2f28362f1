/*
 * Loads one downloadable binary by trying three sources in order: memory, then an on-disk cache
 * file whose saved version matches, then an HTTP download from url. A download writes the bytes to
 * the cache, records the version, and keeps the bytes in memory. A temporary GameObject owns the
 * request subscription, so destroying it ends the request.
 */
using System;
using System.IO;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran.Model
{
	public class ResponseLoadingView
	{
		public int id;
		public string url;
		public int version;
		private byte[] binary;
		private GameObject loader;
		
		//---binaryが初期化済みかつバージョンが一致するか
		public bool IsInit()
		{
			// An empty array counts as not loaded, even when the cached version matches.
			return binary != null && binary.Length > 0 && VersionCheck();
		}

		//--ファイル名の取得
		public string FileName
		{
			get
			{
				return Path.GetFileName(url);
			}
		}

		//--バイナリを返す
		public byte[] GetBinary()
		{
			return binary;
		}

		//--バージョンチャック
		public bool VersionCheck()
		{
			var path = PersistenceUtility.GetAbsoluteCachePath() + "/" + FileName;
			return VersionUtil.Check(path,version);
		}

		//---初期ロード
		public void Init(Action onComplete, Action<Exception> onError)
		{
			if (IsInit())
			{
				if (onComplete != null)
				{
					onComplete();
				}
				return;
			}
			if (loader != null)
			{
				// Destroying an earlier loader disposes any download still in flight before a new
				// one starts.
				UnityEngine.Object.Destroy(loader);
			}
			binary = null;
			if (VersionCheck())
			{
				binary = File.ReadAllBytes(PersistenceUtility.GetAbsoluteCachePath() + "/" + FileName);
				if (onComplete != null)
				{
					onComplete();
				}
				return;
			}
			loader = new GameObject("Loading:" + FileName);
			ObservableWWW.GetWWW(url, APIManager.CreateCommonHeader(0), null).Subscribe(delegate(WWW www)
			{
				string cachePath = PersistenceUtility.GetAbsoluteCachePath() + "/" + FileName;
				File.WriteAllBytes(cachePath, www.bytes);
				// The version is saved only after the write returns, so a failed write leaves the
				// old version record.
				VersionUtil.Save(cachePath, version);
				binary = www.bytes;
				if (onComplete != null)
				{
					onComplete();
				}
				UnityEngine.Object.Destroy(loader);
			}, delegate(Exception error)
			{
				UnityEngine.Object.Destroy(loader);
				onError(error);
			}).AddTo(loader);
		}
	}
}
