/*
 * Creates a user from the equipped item ids of the chosen outfit. It stores the returned id, name
 * and password in UserSettings, and then calls onComplete.
 */
using System;
using System.Collections.Generic;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Dao
{
	/// <summary>
	/// 最初のアバター選びで選んだ服でユーザーを作り、そのログイン情報を保存する
	/// </summary>
	public class UserCreateDao : DaoBase<UserCreateResponse>
	{
		protected override string ApiEndpointUrl
		{
			get { return "/api/users"; }
		}

		protected override bool IsGetMethod { get { return false; } }

		public void Request(UserOutfit outfit, Action onComplete, Action<Exception> onError)
		{
			var dictionary = new Dictionary<string, string>();
			// For example, equipped ids 10, 25 and 31 are posted as "10,25,31".
			dictionary["itemIds"] = string.Join(",", outfit.GetEquipedItemId().ConvertAll(a => a.ToString()).ToArray());
			Download(dictionary, result =>
			{
				// Saved before onComplete, so code run from the callback already sees the new
				// login info.
				UserSettings.UpdateUserInfo(result.userId, result.userName, result.password);
				onComplete();
			}, onError);
		}
	}
}
