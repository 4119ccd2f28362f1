/*
 * Drives an in-field rabbit through a shared time status: each status value plays the animation
 * clip of the same name. When the status equals puzzleStartStatus, it also asks the server for
 * puzzle progress and binds a tap on the collider to a web view. Each server response chooses the
 * activate, progress or exchange page, and may show a speech balloon. Closing the web view returns
 * the outing state machine to idle. By default it then requests the status again and rebinds the
 * tap, so the rabbit keeps following the server's progress after each visit.
 */
using Selririx.Framework;
using Selririx.Framework.Logger;
using Selririx.Pocoran.Brains;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Triggers;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Model;
using UnityEngine;
using UnityEngine.EventSystems;
using UniRx;
using System;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// イースターパズル用ウサギの制御クラス
	/// </summary>
	public class EasterPuzzleRabbit : CustomMonoBehaviour
	{
		[SerializeField]
		TimeStatusComponent timeStatusComponent;

		/// <summary>
		/// Timeing of start event.
		/// </summary>
		[SerializeField]
		string puzzleStartStatus = "easterEgg4";

		/// <summary>
		/// Animation component.
		/// </summary>
		[SerializeField]
		Animation animation;

		/// <summary>
		/// Remote url of activate.
		/// </summary>
		[SerializeField]
		private string activateUrlEndpoint = "/puzzle/activate";

		/// <summary>
		/// Remote url of progresss.
		/// </summary>
		[SerializeField]
		private string progressUrlEndpoint = "/puzzle/progress";

		/// <summary>
		/// Remote url of exchange.
		/// </summary>
		[SerializeField]
		private string exchangeUrlEndpoint = "/puzzle/easter_puzzle/rewards";

		/// <summary>
		/// The api endpoint.
		/// </summary>
		[SerializeField]
		private string apiEndpoint = "/api/users/@me/puzzle";

		/// <summary>
		/// The web view URLs are the fixed uniwebview scheme prefix, then the configured API base,
		/// then the endpoint path, joined with no encoding.
		/// </summary>
		public string ActivateWebViewUrl {
			get {
				return "uniwebview://link?url=" + GlobalSettings.ApiEndPointUrl + activateUrlEndpoint;		
			}
		}

		public string ProgressWebViewUrl {
			get {
				return "uniwebview://link?url=" + GlobalSettings.ApiEndPointUrl + progressUrlEndpoint;		
			}
		}

		public string ExchangeWebViewUrl {
			get {
				return "uniwebview://link?url=" + GlobalSettings.ApiEndPointUrl + exchangeUrlEndpoint;		
			}
		}

		public string ApiUrl {
			get {
				return GlobalSettings.ApiEndPointUrl + apiEndpoint;		
			}
		}

		[SerializeField]
		private Vector3 offsetBallon = new Vector3(0f, 1f, 0f);


		[SerializeField]
		private Collider2D collider;

		IDisposable _tapDisposable;

		CommonTextBalloon _textBalloon;

		[SerializeField]
		TextEasePair messageStart;

		[SerializeField]
		TextEasePair messageComplete;

		[SerializeField]
		private bool isRefreshOnExitWebView = true;

		// Use this for initialization
		void Start()
		{
			// Every status change goes to both handlers, so the animation and the tap binding
			// always follow the same status value.
			this.timeStatusComponent.TimeStatus.Subscribe(x => {
				this.UpdateAnimation(x);
				this.UpdateBehavior(x);
			});
		}

		private void UpdateAnimation(string status)
		{
			// A null or empty status plays nothing, but UpdateBehavior still runs for it and drops
			// the tap binding.
			if (this.animation == null || status.IsNullOrEmpty()) {
				return;
			}

			this.animation.Play(status);
		}

		private void UpdateBehavior(string status)
		{
			// The old tap subscription is disposed on every status change, so after leaving the
			// start status the rabbit stops opening the web view.
			if(this._tapDisposable != null)
			{
				this._tapDisposable.Dispose();
			}
			

			if(status != this.puzzleStartStatus)
			{
				return;
			}

			// The lambdas capture this local: the response writes it, and each tap reads whatever
			// value it holds at that moment.
			string currentUrl = null;

			this.RequestPuzzlePanelStatus().Subscribe(response => {

				// isFinish is checked first, so a finished puzzle goes to the exchange page even
				// if isActive is false.
				if(response.isFinish)
				{
					currentUrl = this.ExchangeWebViewUrl;
					this.ShowMessage(this.messageComplete);
				} else if(!response.isActive) {
					currentUrl = this.ActivateWebViewUrl;
					this.ShowMessage(this.messageStart);
				} else {
					currentUrl = this.ProgressWebViewUrl;
				}
					
			});

			this._tapDisposable = this.collider
				.OnPointerClickEventAsObservable()
				.Subscribe(_ => {
					// The state machine goes busy before the web view opens and back to idle in
					// RefreshOnWebViewExit, which runs as the close callback.
					OutingBrain.Instance.fsm.GoBusy();
					UrlSchemeUtil.Execute(currentUrl, () => {
						this.RefreshOnWebViewExit();
					}, true);
				});
		}

		/// <summary>
		/// This repeats UpdateBehavior's request and binding. Its close callback calls this method
		/// again, so every web view visit chains into a fresh status check and a new tap binding.
		/// </summary>
		private void RefreshOnWebViewExit()
		{
			OutingBrain.Instance.fsm.GoIdle();

			// With refresh turned off, the existing tap binding and its last URL stay in use.
			if(!this.isRefreshOnExitWebView)
			{
				return;
			}

			if(this._tapDisposable != null)
			{
				this._tapDisposable.Dispose();
			}

			string currentUrl = null;

			this.RequestPuzzlePanelStatus().Subscribe(response => {

				if(response.isFinish)
				{
					currentUrl = this.ExchangeWebViewUrl;
					this.ShowMessage(this.messageComplete);
				} else if(!response.isActive) {
					currentUrl = this.ActivateWebViewUrl;
					this.ShowMessage(this.messageStart);
				} else {
					currentUrl = this.ProgressWebViewUrl;

					// In progress, any balloon left from the start or complete message is closed,
					// since neither applies any more.
					if(this._textBalloon != null)
					{
						this._textBalloon.Close();
						this._textBalloon = null;
					}
				}

			});

			this._tapDisposable = this.collider
				.OnPointerClickEventAsObservable()
				.Subscribe(_ => {
					OutingBrain.Instance.fsm.GoBusy();
					UrlSchemeUtil.Execute(currentUrl, () => {
						this.RefreshOnWebViewExit();
					}, true);
				});
		}

		void ShowMessage(TextEasePair t)
		{
			UserStoryModel story = UserDataManager.Instance.GetStory(103);
			// The message is skipped when any one of these three tutorial checks is true.
			var tutorial = story.PackageId == 1030003
				|| Tutorial.IsNewFieldTutorial()
				|| Tutorial.Is(101, -1, Tutorial.Operator.Equal);

			if (tutorial)
			{
				UnityEngine.Debug.Log("Skip message, during tutorial.");
				return;
			}

			// Only one balloon exists at a time; the previous one is closed before the new one is
			// made above the rabbit at offsetBallon.
			if(this._textBalloon != null)
			{
				this._textBalloon.Close();
				this._textBalloon = null;
			}
			this._textBalloon = PlayerBalloonManager.Instance.CreateTextBalloon()
				.SetPosition(transform.position + this.offsetBallon)
					.DoScaleY(0.3f, DG.Tweening.Ease.Linear);
			
			// テキスト読み込み
			this._textBalloon.ReadMessage(t);
		}

		/// <summary>
		/// Requests the puzzle panel status.
		/// </summary>
		/// <returns>The puzzle panel status.</returns>
		private IObservable<PuzzlePanelStatusResponse> RequestPuzzlePanelStatus()
		{
			// Failed requests are re-subscribed as Retry(2) allows, and the response JSON is
			// unwrapped from its Envelope entry.
			return ApiUtil.GetWWW(this.ApiUrl)
				.Retry(2)
				.Select(www => {
					return JsonUtility.FromJson<Envelope<PuzzlePanelStatusResponse>>(www.text).entry;
				});
		}
	}

	[Serializable]
	public class PuzzlePanelStatusResponse
	{
		/// <summary>
		/// isActive
		/// </summary>
		public bool isActive;


		/// <summary>
		/// isFinish
		/// </summary>
		public bool isFinish;
	}
}
