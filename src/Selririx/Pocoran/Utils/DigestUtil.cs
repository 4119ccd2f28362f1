/*
 * Computes a file's MD5 digest as a lowercase hex string.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Selririx.Pocoran.Utils
{
	/// <summary>
	/// ファイルのダイジェスト計算
	/// </summary>
	public static class DigestUtil
	{
		/// <summary>
		/// ファイル内容のMD5(16進小文字)。ファイルがなければ空文字
		/// </summary>
		public static string CalcMd5(string path)
		{
			if (!File.Exists(path))
			{
				return string.Empty;
			}
			using (var md5 = MD5.Create())
			using (var stream = File.OpenRead(path))
			{
				byte[] hash = md5.ComputeHash(stream);
				var sb = new StringBuilder(hash.Length * 2);
				foreach (byte b in hash)
				{
					// x2 writes each byte as two lowercase hex digits, so the 16-byte digest
					// becomes 32 characters.
					sb.Append(b.ToString("x2"));
				}
				return sb.ToString();
			}
		}
	}
}
