/*
 * Reports entering a field by posting the current Photon room name to the v2 enter endpoint for
 * that field id, as a fire-and-forget authorized request.
 */
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Util;
using System;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran.Dao
{
	public class FieldEnterDao
	{
		private string ApiEndPointUrl
		{
			get
			{
				return GlobalSettings.ApiEndPointUrl + "/api/v2/users/@me/field/{0}/enter";
			}
		}

		public void Enter(long fieldId)
		{
			WWWForm wWWForm = new WWWForm();
			// This reads PhotonNetwork.room, so the client must already be in a room.
			wWWForm.AddField("photonRoomName", PhotonNetwork.room.name);
			ObservableExtensions.Subscribe<WWW>(ApiUtil.PostWWW(string.Format(this.ApiEndPointUrl, fieldId), true, wWWForm, null));
		}
	}
}
