/*
 * Downloads a field's background tile images into the cache, one file per URL index under
 * field_{id}. HashUtil checks each tile against its URL, so LazyCheckModified and
 * StartDownloadMapImage skip tiles already saved for that URL. Progress counts up to the number of
 * URLs.
 */
using System;
using System.Collections;
using System.IO;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;
using UnityEngine;

namespace Selririx.Pocoran.Manager
{
	/// <summary>
	/// お出かけフィールドの背景画像(タイル)を端末に落とす
	/// </summary>
	public class FieldMapDownloader
	{
		private readonly Field field;
		private readonly FieldInitInfo info;

		public FieldMapDownloader(Field field, FieldInitInfo info)
		{
			this.field = field;
			this.info = info;
		}

		private string[] Urls
		{
			// Missing image info or a missing URL list counts as zero tiles.
			get { return info.backgroundImageInfo == null || info.backgroundImageInfo.urls == null ? new string[0] : info.backgroundImageInfo.urls; }
		}

		/// <summary>
		/// タイル画像の保存先
		/// </summary>
		public static string GetLocalPath(long fieldId, int index)
		{
			return PersistenceUtility.GetAbsoluteCachePath() + "/field_" + fieldId + "/" + index;
		}

		/// <summary>
		/// 進捗の最大値(タイル画像の枚数)
		/// </summary>
		public long GetMaxProgressValue()
		{
			return Urls.Length;
		}

		private bool IsDownloaded(int index)
		{
			return HashUtil.Check(GetLocalPath(field.id, index), Urls[index]);
		}

		/// <summary>
		/// 落としていない(または更新された)画像があるか
		/// </summary>
		public bool LazyCheckModified()
		{
			for (int i = 0; i < Urls.Length; i++)
			{
				if (!IsDownloaded(i))
				{
					return true;
				}
			}
			return false;
		}

		public IEnumerator StartDownloadMapImage(ProgressContext progress, Action onComplete, Action<string> onError)
		{
			string[] urls = Urls;
			for (int i = 0; i < urls.Length; i++)
			{
				if (!IsDownloaded(i))
				{
					WWW www = new WWW(urls[i]);
					yield return www;
					if (!string.IsNullOrEmpty(www.error))
					{
						// The first failed download stops the loop and reports the error;
						// onComplete is not called and the later tiles stay as they were.
						onError(www.error);
						yield break;
					}
					string path = GetLocalPath(field.id, i);
					Directory.CreateDirectory(Path.GetDirectoryName(path));
					File.WriteAllBytes(path, www.bytes);
					// Recorded after the file is written, so a tile counts as done only once its
					// bytes are saved.
					HashUtil.Save(path, urls[i]);
				}
				// Progress also advances for skipped tiles, so on success it reaches the tile
				// count.
				progress.Notify(i + 1);
			}
			onComplete();
		}
	}
}
