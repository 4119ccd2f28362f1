/*
 * Avatar thumbnail of another user, saved in the device database and keyed by account id.
 */
using System;
using SQLite4Unity3d;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// 他ユーザーのアバターサムネイル。端末のDBにも保存する
	/// </summary>
	[Serializable]
	public class UserAvatarTextureSqliteForThumb : UserAvatarTexture
	{
		[PrimaryKey]
		public long userAccountId;
	}
}
