/*
 * Records an integer version in a sibling file named after the data file plus .version, and checks
 * that both files exist and the stored number matches.
 */
using System.IO;

namespace Selririx.Pocoran.Utils
{
	/// <summary>
	/// 保存ファイルの横にバージョンを持ち、更新の有無を判定する
	/// </summary>
	public static class VersionUtil
	{
		private const string Extension = ".version";

		public static void Save(string path, int version)
		{
			File.WriteAllText(path + Extension, version.ToString());
		}

		/// <summary>
		/// ファイルが存在し、保存済みのバージョンが一致するか
		/// </summary>
		public static bool Check(string path, int version)
		{
			if (!File.Exists(path) || !File.Exists(path + Extension))
			{
				return false;
			}
			int saved;
			return int.TryParse(File.ReadAllText(path + Extension), out saved) && saved == version;
		}
	}
}
