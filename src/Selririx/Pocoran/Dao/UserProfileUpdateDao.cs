/*
 * Posts profile changes as a form built from a JSON object of strings. The retry popup is turned
 * off, so field-level errors come back to the caller.
 */
using System;
using System.Collections.Generic;
using JsonFx.Json;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Dao
{
	/// <summary>
	/// 自分のプロフィールの更新. 入力エラーがあれば項目ごとのメッセージが返る
	/// </summary>
	public class UserProfileUpdateDao : DaoBase<ProfileUpdateResponse>
	{
		protected override string ApiEndpointUrl
		{
			get { return "/api/users/@me/profile"; }
		}

		public override bool ReqireAuthorization
		{
			get { return true; }
		}

		protected override bool IsGetMethod
		{
			get { return false; }
		}

		/// <summary>
		/// Failures are left to onError, so the screen can show input errors itself.
		/// </summary>
		protected override bool IsShowRetryPopup
		{
			get { return false; }
		}

		/// <param name="json">UserProfile.CreateUpdateJson で作った更新内容</param>
		public void Request(string json, Action<ProfileUpdateResponse> onNext, Action<Exception> onError)
		{
			// The JSON must be a flat object of string values. A null result becomes an empty
			// form.
			var postData = JsonReader.Deserialize<Dictionary<string, string>>(json) ?? new Dictionary<string, string>();
			base.Download(postData, onNext, onError);
		}
	}
}
