/*
 * Describes a loading-screen image, either tips or banner, and manages its bytes. Init serves them
 * from memory when loaded, or from the cache file when VersionCheck matches version. Otherwise it
 * downloads url, writes the file and its version to the cache and keeps the bytes. A temporary
 * GameObject owns the download subscription, so destroying it ends the request. IsInPeriod filters
 * by optional start and end times. Clear drops the bytes, so the next Init loads them again.
 */
using System;
using System.IO;
using UnityEngine;
using UniRx;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;
using JsonFx.Json;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// ローディングバナーモデル
	/// </summary>
	[System.Serializable]
	public class LoadingViewModel
	{
		/// <summary>
		/// 画像の種別
		/// tips:tipsで使用
		/// banner:バナー表示
		/// </summary>
		public enum ImageType
		{
			tips = 1,
			banner
		}

		public int id;
		public string url;
		public int version;
		public string scene;
		public string kind;
		public long levelCapacity;

		[SerializeField] private string startAt;
		[SerializeField] private string endAt;

		private byte[] binary;
		private GameObject loader;

		/// <summary>
		/// 開始日時
		/// </summary>
		[JsonName("startAt")]
		public DateTime? StartAt
		{
			get;
			set;
		}
		/// <summary>
		/// 終了日時
		/// </summary>
		[JsonName("endAt")]
		public DateTime? EndAt
		{
			get;
			set;
		}

		/// <summary>
		/// バイナリを初期化してもよいか
		/// </summary>
		/// <returns></returns>
		public bool IsInit()
		{
			// True only when non-empty bytes are in memory and the cached file still passes
			// VersionCheck; Init uses it to skip loading entirely.
			return this.binary != null && this.binary.Length > 0 && this.VersionCheck();
		}

		/// <summary>
		/// ファイル名を取得
		/// </summary>
		public string FileName
		{
			get
			{
				return Path.GetFileName( url );
			}
		}

		/// <summary>
		/// ローディングバナーが現在の時間内に存在するかチェックする
		/// </summary>
		/// <returns></returns>
		public bool IsInPeriod( DateTime now )
		{
			// A missing bound is open, so with neither time set any moment is in period; both
			// bounds are inclusive, so now equal to EndAt still returns true.
			if ( StartAt.HasValue && StartAt > now )
			{
				return false;
			}
			if ( EndAt.HasValue && EndAt < now )
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// バイナリデータを取得する
		/// </summary>
		public byte[] GetBinary()
		{
			return binary;
		}

		/// <summary>
		/// 画像の種別を取得する
		/// </summary>
		public ImageType GetImageType()
		{
			ImageType type;
			try
			{
				type = (ImageType)Enum.Parse( typeof( ImageType ), kind, true );
			}
			catch ( Exception error )
			{
				Debug.LogError( "ローディングビューの種類の取得に失敗しました。 kind: " + kind + " error:" + error );
				// A null or unparseable kind logs an error and falls back to tips.
				type = ImageType.tips;
			}
			return type;
		}

		/// <summary>
		/// 遷移先の画面名を取得する
		/// </summary>
		public SceneManager.SceneName GetToSceneName()
		{

			SceneManager.SceneName sceneName;
			try
			{
				sceneName = (SceneManager.SceneName)Enum.Parse( typeof( SceneManager.SceneName ), scene, true );
			}
			catch ( Exception error )
			{
				Debug.LogError( "LoadingViewModel シーン名の取得に失敗しました。toSceneName: " + scene + " error:" + error );
				sceneName = SceneManager.SceneName.NONE;
			}
			return sceneName;
		}

		/// <summary>
		/// バージョンチェックを行い、端末に保存されているファイルが最新あるいはすでにバイナリにデーターが存在するかどうかをチェックする
		/// ファイルが存在しないなら、常に最新版ではないとみなされる
		/// </summary>
		public bool VersionCheck()
		{
			var path = PersistenceUtility.GetAbsoluteCachePath() + "/" + FileName;
			return VersionUtil.Check( path, version );
		}

		/// <summary>
		/// 読み込んだバイナリをクリアする
		/// </summary>
		public void Clear()
		{
			this.binary = null;
		}

		public void Init( Action onComplete, Action<Exception> onError )
		{
			//すでにバイナリが存在した場合は、処理を終了する
			if ( this.IsInit() as bool? == true )
			{
				if ( onComplete != null )
				{
					onComplete();
				}
				return;
			}
			// Destroying the previous loader disposes its subscription through AddTo, ending any
			// download still running before a new one starts.
			if ( loader != null )
			{
				MonoBehaviour.Destroy( loader );
			}
			// Bytes are dropped first, so IsInit stays false until this load succeeds.
			this.binary = null;

			//端末に最新版のファイルが保存されているかバージョンチェック
			if ( this.VersionCheck() )
			{
				//最新版なので、ファイルからバイナリを読み込み
				this.binary = File.ReadAllBytes( PersistenceUtility.GetAbsoluteCachePath() + "/" + FileName );
				if ( onComplete != null )
				{
					onComplete();
				}
			}
			else
			{
				//最新版ではないので、URLからデータをダウンロードする
				loader = new GameObject( "Loading:" + FileName );
				ObservableWWW
				.GetWWW( url, APIManager.CreateCommonHeader() )
					.Subscribe( www =>
				{
					// Saves the file first and its version second, then keeps the downloaded
					// bytes, so later Init calls return at once.
					var path = PersistenceUtility.GetAbsoluteCachePath() + "/" + FileName;
					//ファイルの保存
					File.WriteAllBytes( path, www.bytes );
					//バージョンの保存
					VersionUtil.Save( path, version );

					//バイナリデータの保存
					this.binary = www.bytes;

					if ( onComplete != null )
					{
						onComplete();
					}

					MonoBehaviour.Destroy( loader );
				}, error =>
				{
					// onError is invoked without a null check, so callers must pass one whenever a
					// download can happen.
					MonoBehaviour.Destroy( loader );
					onError( error );
				} ).AddTo( loader );
			}
		}
	}
}
