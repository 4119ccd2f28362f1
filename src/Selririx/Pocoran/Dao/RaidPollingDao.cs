/*
 * Polls the state of one boss instance by posting a count. Send goes through the base Download
 * with no error callback, zero retries and no retry popup. SendByApiUtil posts directly through
 * ApiUtil with a three-second timeout and parses the envelope with JsonUtility. On an
 * expired-token error it refreshes through RefreshAccessTokenResponseDao and repeats the post
 * once. If that repeat also fails, it shows a popup whose button returns to the title scene.
 */
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Util;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran.Dao
{
	public class RaidPollingDao : DaoBase<RaidPollingResponse>
	{
		protected override string ApiEndpointUrl
		{
			get
			{
				return "/api/users/@me/boss/{0}";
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

		/// <summary>
		/// Zero retries means each poll is a single attempt.
		/// </summary>
		protected override int RetryCount 
		{
			get
			{
				return 0;
			}
		}

		protected override bool IsShowRetryPopup
		{
			get
			{
				return false;
			}
		}

		public void Send(long bossInstanceId, int count, Action<RaidPollingResponse> onNext)
		{
			var postData = new Dictionary<string, string>();
			postData["count"] = count.ToString();

			// The result of GetUrl is formatted with the boss instance id into the {0}
			// placeholder, and the error callback is null.
			Download(string.Format(GetUrl(), bossInstanceId), postData, onNext, null);
		}

		/// <summary>
		/// フリーズ問題対応のためにApiUtil使いに書き換え
		/// </summary>
		public void SendByApiUtil(long bossInstanceId, int count, Action<RaidPollingResponse> onNext)
		{
			var url = string.Format(GetUrl(), bossInstanceId);
			WWWForm form = new WWWForm();
			form.AddField("count", count.ToString());

			// The three-second timeout applies only to this first post; the repeat after a token
			// refresh has none.
			ApiUtil.PostWWW(url, true, form)
				.Timeout(TimeSpan.FromSeconds(3))
				.Subscribe((response) =>
				{
					// If parsing yields null, onNext is not called and the poll produces no
					// result.
					var responseDummy = JsonUtility.FromJson<Envelope<RaidPollingResponse>>(response.text);
					if (responseDummy != null)
					{
						onNext(responseDummy.entry);
					}
				}, (error) =>
				{
					// 認証切れならリフレッシュして再リクエスト
					if (error is WWWErrorException)
					{
						// Only a WWWErrorException whose API error code equals the expired_token
						// name leads to a refresh. Any other error, including a timeout, ends with
						// no callback.
						var errorCode = ApiUtil.GetApiErrorCode(error as WWWErrorException);
						if (errorCode == APIManager.ClosedErrorCode.expired_token.ToString())
						{
							var refresh = new RefreshAccessTokenResponseDao();
							// リフレッシュ成功したらリクエストやり直し
							refresh.RequestByApiUtil (
								(_) => {
									// The repeat reuses the same url and form objects.
									ApiUtil.PostWWW (url, true, form)
									.Subscribe((retryRes) => {
											var responseDummy = JsonUtility.FromJson<Envelope<RaidPollingResponse>>(retryRes.text);
											if (responseDummy != null)
											{
												onNext(responseDummy.entry);
											}
									}, (retryRes) => {	// リトライでも失敗はタイトルに戻して再ログイン
											// Both the popup's close action and its button call
											// BackToTitle.
											SingletonMonoBehaviour<PopupManager>.Instance.CreateBasicPopup("認証切れです。再度タイトルからログインしてください", BackToTitle, new BasicPopup.ButtonInfo(BasicPopup.ButtonType.CLOSE, BackToTitle, true));
									});
									}, null, null);
						}
					}
				});
		}

		private void BackToTitle()
		{
			// Loads the Title scene with an empty parameter dictionary and no transition
			// animation.
			ApplicationMonoBehaviour<Selririx.Pocoran.Managers.SceneManager>.Instance.Load(Selririx.Pocoran.Managers.SceneManager.SceneName.Title,
			                    new Dictionary<string, object>() {  }, Selririx.Pocoran.Managers.SceneManager.SceneAnimation.None);
		}
	}
}
