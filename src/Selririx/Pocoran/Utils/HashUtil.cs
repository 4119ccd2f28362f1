/*
 * Keeps the server's hash for a cached file in a sidecar file named path plus ".hash", and
 * compares it to decide whether the cache is current.
 */
using System.IO;

namespace Selririx.Pocoran.Utils
{
	/// <summary>
	/// 保存ファイルの横にサーバーのハッシュ値を持ち、更新の有無を判定する
	/// </summary>
	public static class HashUtil
	{
		private const string Extension = ".hash";

		private static string HashPath(string path)
		{
			return path + Extension;
		}

		public static void Save(string path, string hash)
		{
			File.WriteAllText(HashPath(path), hash ?? string.Empty);
		}

		/// <summary>
		/// ファイルが存在し、保存済みのハッシュ値が一致するか
		/// </summary>
		public static bool Check(string path, string hash)
		{
			// A null or empty expected hash never matches, so such data never counts as cached.
			// Save writes a null hash as empty, which this check also rejects.
			if (string.IsNullOrEmpty(hash) || !File.Exists(path) || !File.Exists(HashPath(path)))
			{
				return false;
			}
			return File.ReadAllText(HashPath(path)) == hash;
		}

		public static void DeleteHash(string path)
		{
			// The cached file itself is left in place.
			if (File.Exists(HashPath(path)))
			{
				File.Delete(HashPath(path));
			}
		}
	}
}
