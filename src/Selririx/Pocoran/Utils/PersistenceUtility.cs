/*
 * Reads and writes files under Unity's persistent data path; Absolute resolves relative paths
 * against it and leaves rooted ones as given. The ES methods store strings as they are and other
 * values as JSON through JsonFx, Base64-encoding the UTF-8 text when encrypt is set, so a file
 * must be read with the same flag it was written with.
 */
using System;
using System.IO;
using System.Text;
using JsonFx.Json;
using UnityEngine;

namespace Selririx.Pocoran.Utils
{
	/// <summary>
	/// 端末への保存(キャッシュ・セーブファイル)
	/// </summary>
	public static class PersistenceUtility
	{
		private const string CacheFolder = "cache";
		private const string OthersFolder = "others";

		public static string GetAbsolutePersistentDataPath()
		{
			return Application.persistentDataPath;
		}

		/// <summary>
		/// APIキャッシュの保存先(なければ作る)
		/// </summary>
		public static string GetAbsoluteCachePath()
		{
			string path = Path.Combine(GetAbsolutePersistentDataPath(), CacheFolder);
			Directory.CreateDirectory(path);
			return path;
		}

		/// <summary>
		/// 他ユーザーのデータ(サムネイル等)の保存先
		/// </summary>
		public static string GetAbsoluteOthersPath()
		{
			string path = Path.Combine(GetAbsolutePersistentDataPath(), OthersFolder);
			Directory.CreateDirectory(path);
			return path;
		}

		private static string Absolute(string path)
		{
			return Path.IsPathRooted(path) ? path : Path.Combine(GetAbsolutePersistentDataPath(), path);
		}

		public static void ESWrite<T>(T data, string path, bool encrypt = true)
		{
			string abs = Absolute(path);
			string dir = Path.GetDirectoryName(abs);
			// Creates missing parent folders so WriteAllText does not fail on a new path.
			if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
			string text = data is string ? data as string : JsonWriter.Serialize(data);
			if (encrypt) text = Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
			File.WriteAllText(abs, text, Encoding.UTF8);
		}

		/// <summary>
		/// 読み込み(ファイルがなければdefault)
		/// </summary>
		public static T ESRead<T>(string path, bool encrypt = true)
		{
			string abs = Absolute(path);
			if (!File.Exists(abs)) return default(T);
			string text = File.ReadAllText(abs, Encoding.UTF8);
			// With encrypt set, text that is not valid Base64 makes FromBase64String throw; a
			// missing file has already returned default(T).
			if (encrypt) text = Encoding.UTF8.GetString(Convert.FromBase64String(text));
			// Strings skip JSON parsing, matching ESWrite, which stores them unserialized.
			if (typeof(T) == typeof(string)) return (T)(object)text;
			return JsonReader.Deserialize<T>(text);
		}

		public static bool EsExist(string path)
		{
			return File.Exists(Absolute(path));
		}

		public static void EsDelete(string path)
		{
			string abs = Absolute(path);
			if (File.Exists(abs)) File.Delete(abs);
		}

		/// <summary>
		/// フォルダ内のファイル名一覧
		/// </summary>
		public static string[] EsGetFiles(string directoryPath)
		{
			string abs = Absolute(directoryPath);
			if (!Directory.Exists(abs)) return new string[0];
			string[] files = Directory.GetFiles(abs);
			// Only bare names are returned, and only for files directly in the folder, not in
			// subfolders.
			for (int i = 0; i < files.Length; i++) files[i] = Path.GetFileName(files[i]);
			return files;
		}

		/// <summary>
		/// キャッシュを1件削除(キャッシュ・永続データのどちらにあっても)
		/// </summary>
		public static void RemoveCache(string key)
		{
			// GetAbsoluteCachePath also creates the cache folder. The key is tried under both
			// roots, and EsDelete ignores a file that is not there.
			EsDelete(Path.Combine(GetAbsoluteCachePath(), key));
			EsDelete(Path.Combine(GetAbsolutePersistentDataPath(), key));
		}

		/// <summary>
		/// 他ユーザーのデータの保存ファイルを全て削除
		/// </summary>
		public static void ClearOthersSaveFiles()
		{
			string path = Path.Combine(GetAbsolutePersistentDataPath(), OthersFolder);
			if (Directory.Exists(path)) Directory.Delete(path, true);
		}
	}
}
