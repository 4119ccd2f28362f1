using System;

namespace Selririx.Pocoran.Models
{
	/// <summary>
	/// フレンド申請してきたユーザーのプロフィール。端末のDBにも保存する
	/// </summary>
	[Serializable]
	public class UserProfileForFriendSqliteOnRequest : UserProfile
	{
	}
}
