/*
 * Creates an island at an isometric position. x and y are posted as form fields, and the
 * response's Execute runs before the caller's optional callback.
 */
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using JsonFx.Json;
using System;
using System.Collections.Generic;

namespace Selririx.Pocoran.Dao
{
	public class IslandCreateResponseDao : DaoBase<IslandCreateResponse>
	{
		protected override string ApiEndpointUrl
		{
			get
			{
				return "/api/users/@me/islands";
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

		public void Request(IsometricPosition position, Action<IslandCreateResponse> onNext, Action<Exception> onError)
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			// Coordinates use default ToString formatting, so x 3 and y -2 are sent as "3" and
			// "-2".
			dictionary.Add("x", position.x.ToString());
			dictionary.Add("y", position.y.ToString());
			Action<IslandCreateResponse> onNext2 = delegate(IslandCreateResponse a)
			{
				// Runs before onNext, so whatever it does is finished when the caller is notified.
				a.Execute();
				if (onNext != null)
				{
					onNext(a);
				}
			};
			this.Download(dictionary, onNext2, onError);
		}
	}
}
