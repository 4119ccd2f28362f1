/*
 * Posts a list of greeting ids as a JSON array to the authorized greetings endpoint and hands the
 * response to an optional callback.
 */
using Selririx.Pocoran.Model;
using JsonFx.Json;
using System;
using System.Collections.Generic;

namespace Selririx.Pocoran.Dao
{
	public class GreetingCheckDao : DaoBase<GreetingCheckResponse>
	{
		protected override string ApiEndpointUrl
		{
			get
			{
				return "/api/users/@me/greetings";
			}
		}

		public override bool ReqireAuthorization
		{
			get
			{
				return true;
			}
		}

		protected override bool IsGetMethod
		{
			get
			{
				return false;
			}
		}

		public override bool IsDummy
		{
			get
			{
				return false;
			}
		}

		public void Request(List<long> greetingIds, Action<GreetingCheckResponse> onNext)
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			// The ids become JSON array text, for example [5,6].
			dictionary["greetingIds"] = JsonWriter.Serialize(greetingIds);
			Action<GreetingCheckResponse> onNext2 = delegate(GreetingCheckResponse a)
			{
				if (onNext != null)
				{
					onNext(a);
				}
			};
			// Only onNext is supplied, so no error callback reaches Download from here.
			this.Download(dictionary, onNext2);
		}
	}
}
