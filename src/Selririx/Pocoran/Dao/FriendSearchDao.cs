/*
 * Searches friends by keyword, page and sort order, posting all three as form fields to an
 * authorized endpoint and returning a page group.
 */
using Selririx.Pocoran.Model;
using System;
using System.Collections.Generic;

namespace Selririx.Pocoran.Dao
{
	public class FriendSearchDao : DaoBase<FriendPageGroup>
	{
		protected override string ApiEndpointUrl
		{
			get
			{
				return "/api/users/@me/friends/search";
			}
		}

		protected override bool IsGetMethod
		{
			get
			{
				return false;
			}
		}

		public override bool ReqireAuthorization
		{
			get
			{
				return true;
			}
		}

		public void Search(int page, OrderMethod order, string keyword, Action<FriendPageGroup> onNext, Action<Exception> onError)
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			// Dictionary.Add is used, so each key is added exactly once per call.
			dictionary.Add("keyword", keyword);
			dictionary.Add("page", page.ToString());
			// The enum is sent by its member name, as ToString returns it.
			dictionary.Add("order", order.ToString());
			base.Download(dictionary, onNext, onError);
		}
	}
}
