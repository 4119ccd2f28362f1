/*
 * Another user's avatar image, stored in the device database under the account id primary key.
 */
using System;
using SQLite4Unity3d;

namespace Selririx.Pocoran.Models
{
	/// <summary>
	/// 他ユーザーのアバター画像。端末のDBにも保存する
	/// </summary>
	[Serializable]
	public class UserAvatarTextureOtherUserInformation : UserAvatarTexture
	{
		[PrimaryKey]
		public long userAccountId;
	}
}
