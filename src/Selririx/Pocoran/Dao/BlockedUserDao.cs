/*
 * Fetches the blocked-friend list as an observable, parsing the response text with JsonUtility
 * into an Envelope and returning its entry.
 */
using System;
using Selririx.Framework;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran
{
	namespace Dao
	{
		/// <summary>
		/// ブロックしたフレンドのDAO
		/// </summary>
		public class BlockedUserDao
		{
			/// <summary>
			/// Static readonly, so it is built once when the type initialises and a later change to
			/// the API base is not seen.
			/// </summary>
			private static readonly string url = GlobalSettings.ApiEndPointUrl + "/api/users/@me/friends/blocked";
			public System.IObservable<BlockedUser> GetBlockedUserList()
			{
				return ApiUtil.GetWWW(url).Select(www => JsonUtility.FromJson<Envelope<BlockedUser>>(www.text).entry);
			} 
		}
	}
}
