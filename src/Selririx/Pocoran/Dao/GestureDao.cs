/*
 * Triggers a gesture tied to an item and returns an observable that yields the server's JSON reply
 * parsed into an envelope.
 */
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Util;
using JsonFx.Json;
using System;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran.Dao
{
	public class GestureDao
	{
		/// <summary>
		/// A static initializer, so it captures the base URL once, when the type is first
		/// initialized, and later changes to it are not seen.
		/// </summary>
		private static string ApiUrl = Selririx.Pocoran.Common.GlobalSettings.ApiEndPointUrl + "/api/users/@me/items/{0}/gesture";

		public static IObservable<Envelope<GestureExecuteResult>> Execute(long itemId)
		{
			IObservable<WWW> source = ApiUtil.PostWWWErrorHandling(string.Format(GestureDao.ApiUrl, itemId.ToString()), true, new WWWForm(), null);
			// Each emitted response's text is deserialized into the full envelope, not just its
			// entry.
			return Observable.Select<WWW, Envelope<Selririx.Pocoran.Model.GestureExecuteResult>>(source, (WWW www) => JsonReader.Deserialize<Envelope<Selririx.Pocoran.Model.GestureExecuteResult>>(www.text));
		}
	}
}
