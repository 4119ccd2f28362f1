using System;

namespace Selririx.Pocoran.Models
{
	/// <summary>
	/// おすすめユーザーのプロフィール。端末のDBにも保存する
	/// </summary>
	[Serializable]
	public class UserProfileForFriendRecommendSqlite : UserProfile
	{
	}
}
