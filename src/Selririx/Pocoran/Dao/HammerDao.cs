/*
 * Sends a hammer request for one or more user accounts and returns an observable of the decoded
 * result array, logging the raw reply along the way.
 */
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Util;
using JsonFx.Json;
using System;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran.Dao
{
	public class HammerDao
	{
		private static string ApiUrl = Selririx.Pocoran.Common.GlobalSettings.ApiEndPointUrl + "/api/users/@me/hammer";

		public static IObservable<HammerReponse[]> Request(params long[] userAccountIds)
		{
			WWWForm wWWForm = new WWWForm();
			for (int i = 0; i < userAccountIds.Length; i++)
			{
				// Each id is added under the same field name, so ids 1 and 2 produce two
				// userAccountIds entries; no ids means an empty form.
				wWWForm.AddField("userAccountIds", userAccountIds[i].ToString());
			}
			IObservable<WWW> observable = ApiUtil.PostWWWErrorHandling(HammerDao.ApiUrl, true, wWWForm, null);
			IObservable<WWW> logged = Observable.Do<WWW>(observable, delegate(WWW www)
			{
				Debug.Log("obj:" + www.text);
			});
			// The reply is parsed as an envelope, and only its entry array is emitted.
			return Observable.Select<WWW, Selririx.Pocoran.Model.HammerReponse[]>(logged, (WWW www) => JsonReader.Deserialize<Envelope<HammerReponse[]>>(www.text).entry);
		}
	}
}
