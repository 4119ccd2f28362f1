/*
 * Masked avatar thumbnail of another user, stored in the device database with the account id as
 * primary key.
 */
using System;
using SQLite4Unity3d;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// 他ユーザーのアバターマスク付きサムネイル。端末のDBにも保存する
	/// </summary>
	[Serializable]
	public class UserAvatarTextureSqliteForMaskedThumb : UserAvatarTexture
	{
		[PrimaryKey]
		public long userAccountId;
	}
}
