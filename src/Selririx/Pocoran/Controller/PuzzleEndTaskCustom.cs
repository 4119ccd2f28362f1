/*
 * Runs after a field task is cleared when the result's callback path names a puzzle. It requests
 * that callback path from the server. From the reply and the first obtained item it builds a
 * PanelInfo, then loads the active panel's asset bundle to show a puzzle-piece popup.
 */
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Model;
using UnityEngine;
using Selririx.Framework;
using UniRx;
using Selririx.Framework.Logger;
using System;
using System.Collections.Generic;


namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// フィールド上タスク臨時処理、クリア連絡後の臨時処理
	/// </summary>
	public class PuzzleEndTaskCustom : Selririx.Framework.CustomMonoBehaviour, IEndTaskCustom
	{
		public void ProcessPostCollect(FieldTaskResult result, System.Action onComplete)
		{
			// The request and the popup run on their own, while onComplete is called right away
			// without waiting for either.
			this.RequestCallbackURI(result.callbackURLPath)
				.Subscribe(response => {
					PanelInfo panelInfo = new PanelInfo();
					// This expects at least one obtained commodity and treats the first one as the
					// new piece.
					panelInfo.newItemId =  result.obtainedCommodities[0].itemId;
					panelInfo.puzzleCallbackResponse = response;

					this.ShowPopup(panelInfo);
				});

			onComplete();
		}

		public bool IsShowNewItemPopup() {
			return true;
		}
			
		public bool IsSkipProcess(FieldTaskResult result)
		{

			// Processing is skipped when there is no callback path or the path does not contain
			// "puzzle".
			return result.callbackURLPath == null || !result.callbackURLPath.Contains("puzzle");
		}

		/// <summary>
		/// Requests the callback URI.
		/// </summary>
		/// <returns>The callback URI.</returns>
		/// <param name="callbackURI">Callback UR.</param>
		private IObservable<PuzzleCallbackResponse> RequestCallbackURI(string callbackURI)
		{
			string url = GlobalSettings.ApiEndPointUrl + callbackURI;
			return ApiUtil.GetWWW(url).Retry(2).Select(www => {
				return JsonUtility.FromJson<Envelope<PuzzleCallbackResponse>>(www.text).entry;
			});
		}

		/// <summary>
		/// Shows the puzzle piece popup.
		/// </summary>
		/// <param name="info">Panel info.</param>
		private void ShowPopup(PanelInfo info)
		{
			// The loaded bundle asset is treated as a prefab carrying a PuzzlePiecePopup.
			// PopupManager creates the instance, and the info is set on that instance.
			SingleAssetBundleManager.Instance
				.Load<GameObject>(info.puzzleCallbackResponse.GetActivePanel().bundleId)
				.Subscribe(response => {
					PuzzlePiecePopup createObj = response.GetComponent<PuzzlePiecePopup>();
					PuzzlePiecePopup puzzlePiecePopup = PopupManager.Instance.Create(createObj);

					puzzlePiecePopup.SetInfo(info);
				});
		}
	}

	[Serializable]
	public class PuzzleCallbackResponse
	{
		/// <summary>
		/// 進行中ピース一覧
		/// </summary>
		public List<PieceResult> PieceResult;

		/// <summary>
		/// Gets the active panel.
		/// </summary>
		/// <returns>The active panel.</returns>
		public PieceResult GetActivePanel()
		{
			// Returns the first entry with isActive set. It returns null when the list is null,
			// empty or has no active entry.
			var buckyPieceResults = this.PieceResult;

			if(buckyPieceResults.IsNullOrEmpty())
			{
				return null;
			}

			for(int i = 0; i < buckyPieceResults.Count; i++)
			{
				if(buckyPieceResults[i].isActive)
				{
					return buckyPieceResults[i];
				}
			}
			return null;
		}
	}

	[Serializable]
	public class PieceResult
	{
		/// <summary>
		/// isActive
		/// </summary>
		public bool isActive;


		/// <summary>
		/// パズルピースパネルのID
		/// </summary>
		public long panelId;


		/// <summary>
		/// パズルピースパネルのバンドルID
		/// </summary>
		public string bundleId;


		/// <summary>
		/// 所持ピース一覧
		/// </summary>
		public long[] ownedPieces;
	}

	[Serializable]
	public class PanelInfo
	{
		public long newItemId;

		/// <summary>
		/// コールバックのレスポンス
		/// </summary>
		public PuzzleCallbackResponse puzzleCallbackResponse;
	}
}
