/*
 * Posts a comment for an outfit album to an endpoint that requires authorization. SendRequest puts
 * the album id into the path, sends the text under the key message, and calls onNext without
 * response data when the download completes; errors go to onError.
 */
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran.Dao
{
	public class OutfitAlbumCommentSendDao : DaoBase<BlankResponse>
	{
		protected override string ApiEndpointUrl
		{
			get
			{
				return "/api/users/@me/outfit-album-comment/{0}/send";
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

		public void SendRequest(long outfitAlbumId, string message, Action onNext = null, Action<Exception> onError = null)
		{
			string url = GlobalSettings.ApiEndPointUrl + string.Format(ApiEndpointUrl, outfitAlbumId);
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			dictionary.Add("message", message);
			Dictionary<string, string> postParameter = dictionary;
			Download(url, postParameter, delegate
			{
				if (onNext != null)
				{
					onNext();
				}
			}, onError);
		}
	}
}
