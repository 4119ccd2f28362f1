/*
 * Seeds several flower beds with one commodity item in an authorized v2 POST. The bed ids and the
 * item id are each sent as JSON text in form fields.
 */
using Selririx.Pocoran.Model;
using JsonFx.Json;
using System;
using System.Collections.Generic;

namespace Selririx.Pocoran.Dao
{
	public class FlowerBedSeedingResponseDao : DaoBase<FlowerBedSeedingResponse>
	{
		protected override string ApiEndpointUrl
		{
			get
			{
				return "/api/v2/users/@me/flowerbeds/seeding";
			}
		}

		public override bool IsDummy
		{
			get
			{
				return false;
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

		public void RequestSeeding(List<long> ownedIdentifiedItemIds, long commodityItemId, Action<FlowerBedSeedingResponse> onNext, Action<Exception> onError)
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			// The list becomes a JSON array such as [3,8].
			dictionary["ownedIdentifiedItemIds"] = JsonWriter.Serialize(ownedIdentifiedItemIds);
			// A single long serializes to a bare JSON number, so 5 becomes "5".
			dictionary["commodityItemId"] = JsonWriter.Serialize(commodityItemId);
			this.Download(dictionary, onNext, onError);
		}
	}
}
