/*
 * Fetches several server-side master caches in one unauthenticated POST. The requested paths go in
 * a single comma-joined form field, and the caller's callbacks and optional termination check pass
 * straight to the base download.
 */
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Model;
using System;
using System.Collections.Generic;

namespace Selririx.Pocoran.Dao
{
	public class BulkServerMasterCacheDao : DaoBase<BulkCacheResponse[]>
	{
		protected override string ApiEndpointUrl
		{
			get
			{
				return "/api/v2/caches/bulk";
			}
		}

		public override bool ReqireAuthorization
		{
			get
			{
				return false;
			}
		}

		protected override bool IsGetMethod
		{
			get
			{
				return false;
			}
		}

		public void Request(List<string> paths, Action<BulkCacheResponse[]> onNext, Action<Exception> onError, Action onComplete = null, Func<bool> term = null)
		{
			string url = GlobalSettings.ApiEndPointUrl + this.ApiEndpointUrl;
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			// For example the paths "a" and "b" are sent as "a,b".
			string value = string.Join(",", paths.ToArray());
			dictionary.Add("paths", value);
			base.Download(url, dictionary, onNext, onError, onComplete, term);
		}
	}
}
