/*
 * Records a gacha fitting for one or more items by posting their ids as a JSON array. Only
 * completion is reported, because the blank response is discarded.
 */
using Selririx.Pocoran.Models;
using JsonFx.Json;
using System;
using System.Collections.Generic;

namespace Selririx.Pocoran.Dao
{
	public class GachaFittingDao : DaoBase<global::Selririx.Pocoran.Model.BlankResponse>
	{
		protected override string ApiEndpointUrl
		{
			get
			{
				return "/api/users/@me/gacha/fitting";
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

		protected override bool IsShowRetryPopup
		{
			get
			{
				return false;
			}
		}

		public void Request(Action onComplete, Action<Exception> onError, params long[] itemIds)
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			// Because itemIds is params, callers can pass the ids inline: Request(done, fail, 3,
			// 4) sends [3,4], and passing no ids sends an empty array.
			dictionary["itemIds"] = JsonWriter.Serialize(itemIds);
			// The blank response is dropped; the callback only signals completion, and a null
			// onComplete is skipped.
			base.Download(dictionary, delegate(global::Selririx.Pocoran.Model.BlankResponse blank)
			{
				if (onComplete != null)
				{
					onComplete();
				}
			}, onError);
		}
	}
}
