/*
 * Posts the whole room layout to the server as an authorized POST. Request serializes the UserRoom
 * array to JSON under the form key "layout" and hands it to the base class's Download, which
 * reports back through onNext or onError.
 */
using System;
using System.Collections.Generic;
using JsonFx.Json;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Dao
{
	/// <summary>
	/// 部屋の配置(置いたアイテムの一覧)を保存する
	/// </summary>
	public class UserRoomUpdateDao : DaoBase<BlankResponse>
	{
		protected override string ApiEndpointUrl
		{
			get { return "/api/users/@me/rooms/all/items"; }
		}

		protected override bool IsGetMethod { get { return false; } }

		public override bool ReqireAuthorization { get { return true; } }

		public void Request(UserRoom[] layout, Action<BlankResponse> onNext, Action<Exception> onError)
		{
			var postData = new Dictionary<string, string>();
			postData["layout"] = JsonWriter.Serialize(layout);
			Download(postData, onNext, onError);
		}
	}
}
