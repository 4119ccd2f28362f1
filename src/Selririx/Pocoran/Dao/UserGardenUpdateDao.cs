/*
 * Saves an island's garden layout as a JSON array in a POST. The island id is held in a field, and
 * ApiEndpointUrl reads it when the URL is built.
 */
using System;
using System.Collections.Generic;
using JsonFx.Json;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Dao
{
	/// <summary>
	/// 島(敷地)の庭の配置(置いたアイテムの一覧)を保存する
	/// </summary>
	public class UserGardenUpdateDao : DaoBase<BlankResponse>
	{
		/// <summary>
		/// Set by Request just before Download. Until then the URL uses 0.
		/// </summary>
		private long territoryId;

		protected override string ApiEndpointUrl
		{
			get { return "/api/users/@me/islands/" + territoryId + "/items"; }
		}

		protected override bool IsGetMethod { get { return false; } }

		public override bool ReqireAuthorization { get { return true; } }

		public void Request(long territoryId, UserGarden[] layout, Action<BlankResponse> onNext, Action<Exception> onError)
		{
			// Must come before Download, so the URL includes this island. For example, 3 gives
			// "/api/users/@me/islands/3/items".
			this.territoryId = territoryId;
			var postData = new Dictionary<string, string>();
			postData["layout"] = JsonWriter.Serialize(layout);
			Download(postData, onNext, onError);
		}
	}
}
