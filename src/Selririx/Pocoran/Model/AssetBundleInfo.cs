using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Selririx.Framework;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Util;
using UniRx;
using UnityEngine;
using Debug = Selririx.Framework.Logger.Debug;

namespace Selririx.Pocoran.Model
{
	[Serializable]
	public class AssetBundleInfo
	{
		public const string LocalBundlePath = "cgj2ztmspj";

		public const string Columns = "bundleId,hash,size,version";

		public const string DummyPath = "_api_caches_asset-bundles";

		public const bool IsDummy = false;

		public const string VersionDirectory = "Version";

		public string platform;

		public string baseUrl;

		public string bundleId;

		public string hash;

		public long size;

		public int version;

		public AssetBundle assetBundle;

		Dictionary<string, UnityEngine.Object> assets = new Dictionary<string, UnityEngine.Object>();

		IObservable<AssetBundle> observer;

		float progress;

		AssetBundleStorage storage;

		public AssetBundleInfo()
		{
		}

		AssetBundleStorage Storage
		{
			get
			{
				if( storage == null )
				{
					storage = ApplicationMonoBehaviour<AssetBundleStorage>.Instance;
				}
				return storage;
			}
		}

		public static string GetLocalSaveDirectory()
		{
			var localSaveDirectory = PersistenceUtility.GetAbsoluteCachePath() + "/" + LocalBundlePath;
			if( !Directory.Exists( localSaveDirectory ) )
			{
				Directory.CreateDirectory( localSaveDirectory );
			}
			return localSaveDirectory;
		}

		public IObservable<AssetBundle> Load()
		{
			if( CheckBundleHash() )
			{
				if( assetBundle != null )
				{
					return Observable.Return( assetBundle );
				}
				LoadAssetBundleFromFile();
				return Observable.Return( assetBundle );
			}

			if( observer == null )
			{
				UnloadAssetBundle();

				observer = Observable.FromCoroutine<AssetBundle>( (o) => LoadAssetBundleFromServer( o ) ).Publish().RefCount();
			}
			return observer;
		}

		private IEnumerator LoadAssetBundleFromServer( IObserver<AssetBundle> observer )
		{
			string fileName = GetLocalBundlePath();
			string dir		= Path.GetDirectoryName( fileName );

			// 以前のファイルを削除 ＊チェックせずに削除
			try
			{
				File.Delete( fileName );
			}
			catch { }

			// ディレクトリの作成
			try
			{
				Directory.CreateDirectory( dir );
			}
			catch( Exception err )
			{
				Debug.LogError( ColorLog.RED + "Could not save file to local: " + dir + " as " + bundleId );
				this.observer = null;
				observer.OnError( err );
				yield break;
			}

#if UNITY_EDITOR
			string req = GetServerBundlePath();
			Debug.LogFormat( ColorLog.CRAY + "Downloading the asset from {0}", req );
#endif
			// AssetBundlePathInfo を使う場合は URL をこっちで Log から取る必要がある
			using( var www = new WWW( GetServerBundlePath() ) )
			{
				while( !www.isDone )
				{
					yield return ProgressFrame.Zero;
					progress = www.progress;
				}
				var bundle = www.assetBundle ?? null;
				if( www.error != null )
				{
					var error = new WWWErrorException( www, www.text );
					Debug.LogError( this.GetType() + " :: " + error );
					UnloadAssetBundle();
					this.observer = null;
					observer.OnError( error );
					yield break;
				}
				if( bundle == null )
				{
					Debug.LogError( "AssetBundle not found." );
					UnloadAssetBundle();
					this.observer = null;
					observer.OnNext( null );
					observer.OnCompleted();
					yield break;
				}

				// キャッシュ生成
				FileStream stream = null;
				bool isFinished = false;
				try
				{
					stream = new FileStream( fileName, FileMode.Create );
					byte[] result = www.bytes;

					stream.BeginWrite( result, 0, result.Length, a => { 
						stream.EndWrite( a ); 
						isFinished = true; 
					}, null );
				}
				catch( Exception )
				{
					if( stream != null )
					{
						stream.Dispose();
					}
					try
					{
						File.Delete( fileName );

						throw new ApplicationException( "FAILED CACHED PROCESS " + fileName + ".bundle" );
					}
					catch( Exception err )
					{
						Debug.LogError( err.Message );

						Debug.LogError( "New system exception" );
						UnloadAssetBundle();
						this.observer = null;
						observer.OnError( new ApplicationException( "FAILED DELETE CACHED PROCESS" + fileName + ".bundle" ) );
						yield break;
					}
				}
				using( stream )
				{
					yield return new WaitUntil( () => isFinished );
				}

				assetBundle = bundle;
				assets.Clear();
				UnityEngine.Object[] objs = bundle.LoadAllAssets();
				foreach( UnityEngine.Object t in objs )
				{
					assets[t.name.ToLower()] = t;
				}

				this.observer = null;
				observer.OnNext( bundle );
				observer.OnCompleted();
			}
		}

		private void LoadAssetBundleFromFile()
		{
			if( Storage.Has( GetBundleId() ) )
			{
				assetBundle = Storage.Get( GetBundleId() );
			}
			else
			{
				assetBundle = AssetBundle.LoadFromFile( GetLocalBundlePath() );
				Storage.Add( GetBundleId(), GetAssetBundle() );
			}
			assets.Clear();
			UnityEngine.Object[] objs = assetBundle.LoadAllAssets();
			foreach( var t in objs )
			{
				assets[t.name.ToLower()] = t;
			}
		}

		public T GetFile<T>( string fileName )
			where T : UnityEngine.Object
		{
			if( GetAssets().ContainsKey( fileName ))
			{
				return GetAssets()[fileName] as T;
			}

			if( GetAssets().ContainsKey( fileName.ToLower() ) )
			{
				return GetAssets()[fileName.ToLower()] as T;
			}

			return null;
		}

		public void UnloadAssetBundle(bool unloadAllLoadedObjects = true )
		{
			if( unloadAllLoadedObjects )
			{
				ClearLoadedObjects();
				if( assetBundle != null && !Storage.Has( GetBundleId() ) )
				{
					assetBundle.Unload( true );
				}
				assetBundle = null;
			}
			else
			{
				if( assetBundle != null )
				{
					assetBundle.Unload( false );
					// キャッシュから削除
					Storage.Remove( GetBundleId(), true );
				}
			}
			progress = 0;
			observer = null;
		}

		public void ClearLoadedObjects()
		{
			assets.Clear();
		}

		public bool IsLoadComplete()
		{
			return GetProgress() == 1 && CheckBundleHash();
		}

		public string GetServerBundlePath()
		{
			var url = string.Empty;
			url = baseUrl + "/" + platform;
			url += "/" + GetRevisionCode() + "/" + GetBundleId();
			return url;
		}

		public string GetLocalBundlePath()
		{
			return GetLocalSaveDirectory() + "/" + bundleId;
		}

		public bool CheckBundleHash()
		{
			// AssetBundle取得
			// ローカルファイル取得
			var localFilePath = GetLocalBundlePath();
			// Hash比較
			return HashUtil.Check( localFilePath, GetHash() );
		}

		public static AssetBundleInfo Create( Dictionary<string, object> data )
		{
			var info = new AssetBundleInfo();
			info.bundleId = data.GetString( "bundleId", string.Empty );
			info.hash = data.GetString( "hash", string.Empty );
			// ファイルサイズを取得
			info.size = data.GetLong( "size", 0 );
			info.version = data.GetInt( "version", 0 );
			return info;
		}

		public static AssetBundleInfo Create( string bundleId, string hash, long size, int version )
		{
			var info = new AssetBundleInfo();
			info.bundleId = bundleId;
			info.hash = hash;
			info.size = size;
			info.version = version;
			return info;
		}

		public string GetLineText()
		{
			return string.Format( "{0},{1},{2},{3}", bundleId, hash, size, version );
		}

		public string GetBundleId()
		{
			return bundleId;
		}

		public string GetHash()
		{
			return hash;
		}

		public long GetSize()
		{
			return size;
		}

		public int GetVersion()
		{
			return version;
		}

		public string GetRevisionCode()
		{
			return version.ToString();
		}

		public float GetProgress()
		{
			return progress;
		}

		public AssetBundle GetAssetBundle()
		{
			return assetBundle;
		}

		public Dictionary<string, UnityEngine.Object> GetAssets()
		{
			return assets;
		}

		public long GetCurrentDownloadSize()
		{
			return ( long )( GetSize() * GetProgress() );
		}

		public void SetProgress( float value )
		{
			progress = value;
		}

		[Serializable]
		public class Recode
		{
			public string server;
			public string local;
		}

	}
}
