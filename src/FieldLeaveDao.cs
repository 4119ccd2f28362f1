/*
 * Tells the server the player has left a field by posting an empty authorized form to the leave
 * endpoint for that field id.
 */
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Util;
using System;
using UniRx;
using UnityEngine;

public class FieldLeaveDao
{
	private string ApiEndPointUrl
	{
		get
		{
			return GlobalSettings.ApiEndPointUrl + "/api/users/@me/field/{0}/leave";
		}
	}

	public void Leave(long fieldId)
	{
		ObservableExtensions.Subscribe<WWW>(ApiUtil.PostWWW(string.Format(this.ApiEndPointUrl, fieldId), true, new WWWForm(), null));
	}
}
