using System;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Models
{
	/// <summary>
	/// APIの結果で更新されたユーザーキャッシュ(APIパスとハッシュ)
	/// </summary>
	[Serializable]
	public class UserCache : LocalCache
	{
	}
}
