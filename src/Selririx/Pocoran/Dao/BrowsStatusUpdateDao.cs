/*
 * Posts a brows-status update for a key, either through the base download path with the response
 * discarded, or as a raw observable that the caller subscribes to.
 */
using System;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran.Dao
{
	public class BrowsStatusUpdateDao : DaoBase<global::Selririx.Pocoran.Model.BlankResponse>
	{
		public string key;

		protected override string ApiEndpointUrl
		{
			get
			{
				return "/api/users/@me/brows-status/" + key;
			}
		}

		protected override bool IsGetMethod
		{
			get
			{
				return false;
			}
		}

		protected override bool IsShowRetryPopup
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

		public void Request(string key)
		{
			if (this.IsDummy)
			{
				return;
			}
			// The key is stored before Download because ApiEndpointUrl builds the path from it.
			this.key = key;
			base.Download(delegate(global::Selririx.Pocoran.Model.BlankResponse _)
			{
			});
		}

		public IObservable<WWW> RequestAsObservable(string key)
		{
			// This path sends even when IsDummy is true, and stores the key before GetUrl is
			// called, since ApiEndpointUrl reads it.
			this.key = key;
			return Selririx.Pocoran.Util.ApiUtil.PostWWWErrorHandling(this.GetUrl(), this.ReqireAuthorization, new WWWForm(), null);
		}
	}
}
