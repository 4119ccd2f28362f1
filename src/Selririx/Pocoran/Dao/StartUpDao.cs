/*
 * Posts an empty form to the startup endpoint. It ignores the response body and calls onComplete
 * on success.
 */
using System;
using System.Collections.Generic;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Dao
{
	/// <summary>
	/// その日最初の起動をサーバーに知らせる
	/// </summary>
	public class StartUpDao : DaoBase<BlankResponse>
	{
		protected override string ApiEndpointUrl
		{
			get { return "/api/users/@me/startup"; }
		}

		protected override bool IsGetMethod { get { return false; } }

		public override bool ReqireAuthorization { get { return true; } }

		public void Request(Action onComplete, Action<Exception> onError)
		{
			// onComplete is invoked without a null check, so it must be given. onError receives
			// failures.
			Download(new Dictionary<string, string>(), response => onComplete(), onError);
		}
	}
}
