using System;
using SQLite4Unity3d;


namespace Selririx.Pocoran.Model
{

	/// <summary>
	/// 各エリア（絵）情報
	/// </summary>
	[Serializable]
	public class Field {
		
		/// <summary>
		/// リージョンID
		/// </summary>
		[PrimaryKey]
		public long id;
		
		/// <summary>
		/// リージョン名
		/// </summary>
		public string name;
		
		/// <summary>
		/// 配置上限
		/// </summary>
		public long levelCapacity;

		/// <summary>
		/// UIのImageに指定するバンドルキー
		/// </summary>
		public string UIBundleKey
		{
			get { return IdName + "_ui_png"; }
		}

		public string IdName
		{
			// Pads id to at least three digits, e.g. 7 gives "field007" and UIBundleKey
			// "field007_ui_png".
			get{ return string.Format("field{0:d03}", id);}
		}
	}
}
