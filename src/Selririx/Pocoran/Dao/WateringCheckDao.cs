/*
 * Marks friends' waterings as checked with an authorized POST and returns a WateringCheckResponse.
 */
using System;
using System.Collections.Generic;
using JsonFx.Json;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Dao
{
	/// <summary>
	/// フレンドからの水やりを確認済みにし、花壇に反映する
	/// </summary>
	public class WateringCheckDao : DaoBase<WateringCheckResponse>
	{
		protected override string ApiEndpointUrl
		{
			get { return "/api/users/@me/waterings/check"; }
		}

		protected override bool IsGetMethod
		{
			get { return false; }
		}

		public override bool ReqireAuthorization
		{
			get { return true; }
		}

		public void Request(List<long> wateringIds, Action<WateringCheckResponse> onNext)
		{
			var postData = new Dictionary<string, string>();
			// The id list is sent as a single JSON array string, e.g. [5,9]; only onNext is passed
			// to Download.
			postData["wateringIds"] = JsonWriter.Serialize(wateringIds);
			Download(postData, onNext);
		}
	}
}
