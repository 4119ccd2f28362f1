/*
 * Harvests several flower beds in one authorized v2 POST. The owned item ids are sent as a JSON
 * array in a single form field.
 */
using Selririx.Pocoran.Model;
using JsonFx.Json;
using System;
using System.Collections.Generic;

namespace Selririx.Pocoran.Dao
{
	public class FlowerBedHarvestResponseDao : DaoBase<FlowerBedHarvestResponse>
	{
		protected override string ApiEndpointUrl
		{
			get
			{
				return "/api/v2/users/@me/flowerbeds/harvest";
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

		public void RequestHarvest(List<long> ownedIdentifiedItemIds, Action<FlowerBedHarvestResponse> onNext, Action<Exception> onError)
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			// JsonWriter turns the list into JSON array text such as [3,8]; an empty list is sent
			// as an empty array.
			dictionary["ownedIdentifiedItemIds"] = JsonWriter.Serialize(ownedIdentifiedItemIds);
			this.Download(dictionary, onNext, onError);
		}
	}
}
