using System;
using JsonFx.Json;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// アプリケーション設定
	/// </summary>
	[Serializable]
	public class SystemConfigurationModel
	{
		/// <summary> 着せ替えアルバム </summary>
		public bool outfitAlbum;
	}
}
