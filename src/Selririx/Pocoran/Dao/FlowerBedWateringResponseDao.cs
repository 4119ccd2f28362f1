/*
 * Waters several flower beds in one authorized v2 POST. The owned item ids are sent as a JSON
 * array in one form field.
 */
using Selririx.Pocoran.Model;
using JsonFx.Json;
using System;
using System.Collections.Generic;

namespace Selririx.Pocoran.Dao
{
	public class FlowerBedWateringResponseDao : DaoBase<FlowerBedWateringResponse>
	{
		protected override string ApiEndpointUrl
		{
			get
			{
				return "/api/v2/users/@me/flowerbeds/watering";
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

		public void RequestWatering(List<long> ownedIdentifiedItemIds, Action<FlowerBedWateringResponse> onNext, Action<Exception> onError)
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			// JsonWriter turns the list into JSON array text, for example [3,8]; an empty list is
			// sent as an empty array.
			dictionary["ownedIdentifiedItemIds"] = JsonWriter.Serialize(ownedIdentifiedItemIds);
			this.Download(dictionary, onNext, onError);
		}
	}
}
