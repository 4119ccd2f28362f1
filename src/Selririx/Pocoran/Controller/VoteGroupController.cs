/*
 * Places the contest vote objects in a scene and routes a tap on one of them to the popup that
 * fits that contest's current phase. Initialize reads the contest list, registers it with
 * ContestScheduleManager, binds each contest to the vote object whose ContestId matches, and
 * merges their tap streams into one subject. ShowVoteScenePopup then reads that contest's state
 * and either calls onClosed at once or opens the entry list, the vote target list, the aggregation
 * summary or the result web view. Each of those paths receives onClosed to call when it ends, and
 * both methods need a VoteSettingComponent on the same GameObject.
 */
using System;
using UnityEngine;
using UniRx;
using UnityEngine.UI;
using System.Collections.Generic;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Common;
using Selririx.Framework;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using UniLinq;
using Selririx.Pocoran.Brains;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Controller
{
	public class VoteGroupController : CustomMonoBehaviour
	{

		[SerializeField]
		GameObject[] voteObjects;

		[SerializeField]
		VoteEntryListScenePopupController entryListPopupPrefab;

		[SerializeField]
		VoteTargetListViewController voteTargetListViewPrefab;

		[SerializeField]
		VoteSummaryViewController voteSummaryViewPrefab;

		/// <summary>
		/// Created only when Initialize finds contests and a VoteSettingComponent; it stays null
		/// otherwise, which OnTapVoteObjectAsObservable covers.
		/// </summary>
		Subject<IVoteObjectController> onTapVoteObject;

		public void Initialize()
		{

			var contests = ApplicationMonoBehaviour<ServerMasterManager>.Instance. GetContest();
			var voteSetting = GetComponent<VoteSettingComponent>();
			//	contestがない
			if (contests == null || contests.Count == 0 || voteSetting == null) {
				// Returning here leaves onTapVoteObject null, so no vote object is bound and no
				// taps are reported.
				return;
			}

			onTapVoteObject = new Subject<IVoteObjectController>();
			SingletonMonoBehaviour<ContestScheduleManager>.Instance.SetObserver(contests);

			contests.ForEach((ContestModel contest)=>{
				var voteObject = GetVoteObject(contest.contestId);
				// Contests with no matching vote object in voteObjects are skipped.
				if (voteObject != null) {
					voteObject.Initialize(contest);
					// Each vote object's tap stream feeds the shared subject, so one subscription
					// sees taps from all bound objects.
					voteObject.OnTapAsObservable.Subscribe(onTapVoteObject);
				}

			});
				
		}

		/// <summary>
		/// Searches voteObjects in order for the first element carrying an IVoteObjectController
		/// whose ContestId equals id; elements without that component are skipped, and null is
		/// returned when none match.
		/// </summary>
		public IVoteObjectController GetVoteObject(long id)
		{
			Type type = typeof(IVoteObjectController);
			for (var i = 0; i < voteObjects.Length; i++) {
				var voteObject = voteObjects[i].GetComponent(type) as IVoteObjectController;
				if (voteObject == null) {
					continue;
				}
				if (voteObject.ContestId == id) {
					return voteObject;
				}
			}
			return null;
		}

		/// <summary>
		/// タップされたものの種類(投票オブジェクト)を返す
		/// </summary>
		public void SetTapObject(out TapObjectKind kind)
		{
			kind = TapObjectKind.VoteObject;
		}

		public IObservable<IVoteObjectController> OnTapVoteObjectAsObservable()
		{
			// Before Initialize, or when it returned early, an empty stream is returned so
			// subscribers complete instead of hitting null.
			return (onTapVoteObject != null) ? onTapVoteObject : Observable.Empty<IVoteObjectController>();
		}

		public void ShowVoteScenePopup(long contestId, System.Action onClosed)
		{
			//	ポップアップ処理
			var state = SingletonMonoBehaviour<ContestScheduleManager>.Instance.GetContestState(contestId).Value;
			var voteSetting = GetComponent<VoteSettingComponent>();
			// A closed or missing state, or no VoteSettingComponent, ends the flow at once through
			// onClosed, and camera movement is left as it was.
			if (state == null || !state.isOpen || voteSetting == null) {
				onClosed();
				return;
			}
			// Camera movement is stopped for every phase that gets past the check above, including
			// Preparation and End, which then close immediately.
			SingletonMonoBehaviour<CameraMoveManager>.Instance.stopCameraMove = true;
			switch (state.phase) {
			case ContestPhase.Preparation:
				onClosed();
				break;
			case ContestPhase.Entry: {
					var popup = Instantiate(entryListPopupPrefab);
					popup.Open(state, onClosed, voteSetting);
				}
				break;
			case ContestPhase.Vote: {
					var dao = new VoteCheckPrepareDao();
					dao.Request(state.round.contestRoundId, (VotePrepareResponse votePrepareResponse) => {
						// When entries are already present, the target list opens directly;
						// otherwise a ticket must be spent first. Example: a requirement of
						// quantity 1 with a held count of 0 leads to the shop popup, and a held
						// count of 1 or more leads to the ticket-use confirmation.
						if (votePrepareResponse.result.entries.Length > 0) {
							OpenVoteStartPupup(state, votePrepareResponse, onClosed, voteSetting);
						}
						else {
							var requiredItem = votePrepareResponse.result.requirement.requiredItems.First();
							long notUsedItemCount = requiredItem.quantity;

							var itemCount = requiredItem.GetItemCount();
							if (itemCount < notUsedItemCount) {
								OpenTicketNothingPopup(requiredItem, onClosed);
							}
							else {
								OpenTicketUsePopup(state, requiredItem, onClosed, voteSetting);
							}

						}
					}, (Exception error) => {
						// A failed request still calls onClosed so that the caller's flow ends.
						onClosed.Call();
					});
				}
				break;
			case ContestPhase.Aggregation: {
					var popup = Instantiate(voteSummaryViewPrefab);
					var urlComponent = GetComponent<UrlComponent>();
					if (urlComponent != null) {
						// The summary view needs the URL from UrlComponent for its help button;
						// without that component, onClosed is called instead.
						popup.Initialize(state, onClosed, voteSetting, urlComponent.GetUrl());
					}
					else {
						onClosed.Invoke();
					}
				}
				break;
			case ContestPhase.Result: {
					var resultUrl = GetResultWebViewUrl(state);
					UrlSchemeUtil.Execute(resultUrl, onClosed, true);
				}
				break;
			case ContestPhase.End:
				onClosed();
				break;
			}
		}

		/// <summary>
		/// Shared by the direct vote path and the path after a ticket is spent; the list view
		/// receives the response result and onClosed.
		/// </summary>
		void OpenVoteStartPupup(ContestState contestState, VotePrepareResponse response, System.Action onClosed, VoteSettingComponent voteSetting)
		{
			var popup = Instantiate(voteTargetListViewPrefab);
			popup.Initialize(contestState, response.result, onClosed, voteSetting);
		}

		void OpenTicketNothingPopup(RequiredItem requiredItem, System.Action onClosed)
		{
			// The third argument to Show builds a confirmation popup. Confirming it disconnects
			// from Photon and loads the GardenShop scene with the item id in its arguments;
			// declining calls onClosed.
			SingletonMonoBehaviour<OutingBrain>.Instance.outingShopController.Show(requiredItem.itemId, onClosed, () => {
				var popup = SingletonMonoBehaviour<PopupManager>.Instance. Create<SimpleImageConfirmPopupController>(SingletonMonoBehaviour<PopupManager>.Instance.simpleImageConfirmPopupControllerPrefab);
				popup.SetInfo("投票券がありません", "お庭ショップへ移動しますか？", null , requiredItem.itemId, () => {
					PhotonNetwork.Disconnect();
					var args = new System.Collections.Generic.Dictionary<string, object>();
					args["itemId"] = requiredItem.itemId;
					ApplicationMonoBehaviour<SceneManager>.Instance.Load(SceneManager.SceneName.GardenShop, args, SceneManager.SceneAnimation.None);
				}, onClosed);
			} );
		}

		void OpenTicketUsePopup(ContestState contestState, RequiredItem requiredItem, System.Action onClose , VoteSettingComponent voteSetting)
		{
			var popup = SingletonMonoBehaviour<PopupManager>.Instance. Create<SimpleImageConfirmPopupController>(SingletonMonoBehaviour<PopupManager>.Instance.simpleImageConfirmPopupControllerPrefab);
			popup.SetInfo("投票しますか？", "投票券が１枚消費されます。", null, requiredItem.itemId, () => {
				// VotePrepareDao is requested only after the user confirms. Its response opens the
				// vote target list, and a failure calls onClose.
				var dao = new VotePrepareDao();
				dao.Request(contestState.round.contestRoundId, (response) => {
					OpenVoteStartPupup(contestState, response, onClose , voteSetting);
				}, (Exception error) => {
					onClose.Call();
				});
			}, onClose);
		}

		string GetResultWebViewUrl(ContestState state)
		{
			// For a contestRoundId of 12 the inner URL is ApiEndPointUrl followed by
			// /contest/12/result. It is escaped so it can travel as the url query parameter of the
			// uniwebview link.
			var url = GlobalSettings.ApiEndPointUrl + "/contest/" + state.round.contestRoundId + "/result";
			return "uniwebview://link?url=" + WWW.EscapeURL(url);
		}
	}
}
