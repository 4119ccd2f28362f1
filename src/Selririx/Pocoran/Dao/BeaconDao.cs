/*
 * Sends a fire-and-forget beacon GET carrying a command string, but only when both stored tokens
 * exist and report Alive(); otherwise nothing is sent. The header timestamp comes from the managed
 * clock once DateTimeManager is initialised, and from the device's UTC clock before that.
 */
using System;
using System.Collections.Generic;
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
		public class BeaconDao
		{
			//beaconコマンドを送信するメソッド
			public void BeaconLogRequest( string param )
			{
				try
				{
					var unixtime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
					var now = ApplicationMonoBehaviour<DateTimeManager>.Instance.IsInit() ? ApplicationMonoBehaviour<DateTimeManager>.Instance.GetManagedTime().ToUniversalTime() : DateTime.UtcNow;
					var accessToken = UserSettings.GetAccessToken();
					var refreshToken = UserSettings.GetRefreshToken();

					if ( accessToken != null && accessToken.Alive() && refreshToken != null && refreshToken.Alive() )
					{
						Dictionary<string, string> headers;
						// The long cast binds before the division, so whole milliseconds are
						// divided as integers: 1,700,000,000,999 ms gives 1,700,000,000 seconds.
						headers = APIManager.CreateCommonHeader( ( long ) ( now - unixtime ).TotalMilliseconds / 1000 );
						// The scheme comes from the access token's token_type and the credential
						// from the refresh token object's access_token field.
						headers[ "Authorization" ] = string.Format( "{0} {1}", accessToken.token_type, refreshToken.access_token );
						// param is appended without escaping, so the caller must pass a value
						// already valid in a query string.
						var url = GlobalSettings.ApiEndPointUrl + "/api/users/@me/beacon?command=" + param;
						// The response is discarded; no result reaches the caller.
						ObservableWWW.GetWWW( url, headers ).Subscribe
                        (
                            _ => { }
                        );
					}

				}
				catch( Exception e )
				{
					Debug.Log( e.StackTrace )
;				}
		    }
		}
	}
}
