/*
 * Sends the story id and package id as decimal strings in an authorized POST to the navi endpoint.
 * The BlankResponse is ignored: on success Request only calls onComplete, skipping it when null,
 * and errors go to onError.
 */
using System;
using System.Collections.Generic;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Dao
{
	/// <summary>
	/// ストーリー(ナビ)の進み具合を更新する
	/// </summary>
	public class UserStoryUpdateDao : DaoBase<BlankResponse>
	{
		protected override string ApiEndpointUrl
		{
			get { return "/api/users/@me/navi"; }
		}

		protected override bool IsGetMethod { get { return false; } }

		public override bool ReqireAuthorization { get { return true; } }

		public void Request(long storyId, long packageId, Action onComplete, Action<Exception> onError)
		{
			var postData = new Dictionary<string, string>();
			postData["storyId"] = storyId.ToString();
			postData["packageId"] = packageId.ToString();
			Download(postData, response =>
			{
				if (onComplete != null)
				{
					onComplete();
				}
			}, onError);
		}
	}
}
