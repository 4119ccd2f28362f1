/*
 * Saves room light settings. It first replaces every locally stored UserRoomSetting with the given
 * list, then posts one request per setting.
 */
using System;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Dao
{
	/// <summary>
	/// 部屋の設定(ライト)を更新する
	/// </summary>
	public class UserRoomSettingUpdateDao : DaoBase<BlankResponse>
	{
		protected override string ApiEndpointUrl
		{
			get { return "/api/users/@me/rooms/setting"; }
		}

		protected override bool IsGetMethod { get { return false; } }

		public override bool ReqireAuthorization { get { return true; } }

		public void Request(List<UserRoomSetting> settings, Action<BlankResponse> onNext, Action<Exception> onError)
		{
			// 部屋に戻った時も同じ設定になるよう端末のデータも書き換える
			var rdb = ApplicationMonoBehaviour<Rdb>.Instance;
			// Clears all stored settings first, so rooms missing from the list do not keep old
			// values.
			rdb.DeleteAll<UserRoomSetting>();
			rdb.InsertDataAll(settings);
			// Each setting is a separate POST, so onNext and onError may run once for every entry.
			// An empty list sends nothing.
			foreach (var setting in settings)
			{
				var postData = new Dictionary<string, string>();
				postData["territoryId"] = setting.territoryId.ToString();
				postData["light"] = setting.light.ToString();
				Download(postData, onNext, onError);
			}
		}
	}
}
