using UnityEngine;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// 所持ハンマーリストレスポンス
	/// </summary>
	public class HammerReponse
	{
		//ユーザアカウントID
		public long userAccountId;

		/// <summary>
		/// ハンマー
		/// </summary>
		public Hammer[] hammer;
	}


}
