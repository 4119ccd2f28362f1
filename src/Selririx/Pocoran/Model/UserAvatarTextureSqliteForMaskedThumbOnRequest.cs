/*
 * Masked avatar thumbnail for the friend request list, stored in the device database under the
 * account id primary key.
 */
using System;
using SQLite4Unity3d;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// 他ユーザーのアバターマスク付きサムネイル(フレンド申請一覧用)。端末のDBにも保存する
	/// </summary>
	[Serializable]
	public class UserAvatarTextureSqliteForMaskedThumbOnRequest : UserAvatarTexture
	{
		[PrimaryKey]
		public long userAccountId;
	}
}
