using System;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// ランダムユーザー訪問
	/// </summary>
	[Serializable]
	public class VisitRandom
	{
		/// <summary>
		/// ユーザアカウントID
		/// </summary>
		public long userAccountId;
		
		/// <summary>
		/// ユーザ名
		/// </summary>
		public string name;
		
		/// <summary>
		/// ユーザランク
		/// </summary>
		public long level;
		
		/// <summary>
		/// フレンドID
		/// </summary>
		public string friendId;
		
		/// <summary>
		/// 紹介文
		/// </summary>
		public string biography;
		
		/// <summary>
		/// ホームにしているページ "1" ~ "5"
		/// </summary>
		public long homeId;
		
		/// <summary>
		/// 子供ロックパスワード 
		/// </summary>
		public string childLockPassword;
		
		/// <summary>
		/// The field shares its element type's name. C# allows this and decides by context whether
		/// each use means the field or the type.
		/// </summary>
		public SnsAccount[]	SnsAccount;
	}
}
