/*
 * Shows the puzzle panel after a piece is obtained. Already-owned pieces appear at once, and the
 * new piece appears after an effect animation. When every configured piece is owned, the popup
 * switches to the complete view, plays a completion effect, and its first action opens the rewards
 * web view. Opening the popup puts the outing state machine into busy, and each exit path returns
 * it to idle.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Selririx.Pocoran.Common;
using DG.Tweening;
using System;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Brains;
using Selririx.Framework;

namespace Selririx.Pocoran.Controller
{

	/// <summary>
	/// ポップアップ制御
	/// </summary>
	public class PuzzlePiecePopup : BasePopup
	{
		/// <summary>
		/// 枠の画像
		/// </summary>
		[SerializeField]
		private Image flameImage;

		/// <summary>
		/// ベースの画像
		/// </summary>
		[SerializeField]
		private Image baseImage;


		/// <summary>
		/// ピース画像の設定
		/// </summary>
		[SerializeField]
		private List<PieceImageConfig> pieceImageConfigs;

		/// <summary>
		/// In seconds.
		/// </summary>
		[SerializeField]
		private float waitCompleteEffect = 1f;

		[SerializeField]
		private GameObject effectObjPrefab;


		[SerializeField]
		private Button submitButton;


		[SerializeField]
		private GameObject completeDescription;

		[SerializeField]
		private Sprite completeBtnImage;

		[SerializeField]
		private string actionUrl = "/puzzle/easter_puzzle/rewards";

		[SerializeField]
		private GameObject effectCompleteObjPrefab;

        /// <summary>
        /// Sets the info.
        /// </summary>
        /// <param name="panelInfo">Panel info.</param>

		public void SetInfo(PanelInfo panelInfo)
		{
			// The puzzle counts as complete when the number of owned pieces equals the number of
			// configured piece images. For example, nine owned pieces against nine configs gives
			// the complete view.
			bool isProgressEnd = panelInfo.puzzleCallbackResponse.GetActivePanel().ownedPieces.Count() == this.pieceImageConfigs.Count;

			if (isProgressEnd)
			{
				ChangeCompleteView();
				CompletePiece(panelInfo);
			} else 
			{
				this.GetPiece(panelInfo);
			}
			// Clicking the cover is treated as a cancel, so the state machine also goes back to
			// idle that way.
			this.SetCoverClickedAction(this.OnCancel());

			OutingBrain.Instance.fsm.GoBusy();


			this.Open();
		}

		/// <summary>
		/// Gets the piece.
		/// </summary>
		/// <param name="panelInfo">Panel info.</param>
		protected void GetPiece(PanelInfo panelInfo)
		{
			SetOldPieces(panelInfo);
			var newPiecesCoroutine = SetNewPiece(panelInfo);
			StartCoroutine(newPiecesCoroutine);
			// Both actions cancel here; in CompletePiece the first action opens the rewards page
			// instead.
			this.SetAction(new Action[]{ this.OnCancel(), this.OnCancel()});
		}

		/// <summary>
		/// Completes the piece.
		/// </summary>
		protected void CompletePiece(PanelInfo panelInfo)
		{
			SetOldPieces(panelInfo);
			// Both coroutines start at the same time, so the completion effect's wait runs
			// alongside the new-piece effect.
			Coroutine newPiecesCoroutine = StartCoroutine(SetNewPiece(panelInfo));
			StartCoroutine(CompletePiecesCorutine(newPiecesCoroutine));
			this.SetAction(new Action[]{ this.OnComplete(), this.OnCancel()});
		}

		/// <summary>
		/// Sets the old pieces.
		/// </summary>
		/// <param name="panelInfo">Panel info.</param>
		private void SetOldPieces(PanelInfo panelInfo)
		{
			long[] pieces = panelInfo.puzzleCallbackResponse.GetActivePanel().ownedPieces;

			for (int i = 0; i < pieces.Length; i++) 
			{
				// The new piece is skipped so that SetNewPiece can reveal it after its effect
				// ends.
				if(pieces[i] == panelInfo.newItemId)
				{
					continue;
				}
					
				long itemId = pieces[i];
				for (int j = 0; j < this.pieceImageConfigs.Count; j++) 
				{
					PieceImageConfig imageConfig = this.pieceImageConfigs[j];

					if (imageConfig.itemId == itemId) 
					{
						imageConfig.pieceImage.gameObject.SetActive(true);
					}
				}
			}
		}


		private void ChangeCompleteView() {
			this.completeDescription.SetActive(true);
			this.submitButton.image.sprite = this.completeBtnImage;
		}

		private IEnumerator CompletePiecesCorutine(Coroutine preCorutine) {
			
			// Waits waitCompleteEffect seconds from the start of the coroutine, then adds the
			// completion effect under the popup.
			yield return new WaitForSeconds(this.waitCompleteEffect);
			GameObject effectObj = GameObject.Instantiate(this.effectCompleteObjPrefab);
			
			effectObj.transform.SetParent(gameObject.transform, false);
		}

		private IEnumerator SetNewPiece(PanelInfo panelInfo) 
		{
			GameObject effectObj = GameObject.Instantiate(this.effectObjPrefab);
			
			effectObj.transform.SetParent(gameObject.transform, false);
			Animation effectAnimation = effectObj.GetComponent<Animation>();
			
			Image[] images = effectObj.GetComponentsInChildren<Image>();
			Image effectNewPieceImage = null;
			Image effectPieceBrightImage = null;
			for (int i = 0; i < images.Length; i++) {
				// The effect's child images are found by these exact object names; if either image
				// or the Animation is missing, the new piece is never revealed.
				if (images[i].name == "puzzlePiece") {
					effectNewPieceImage = images[i];
				} else if (images[i].name == "puzzlePiece_bright") {
					effectPieceBrightImage = images[i];
				}
			}

			if (effectAnimation == null 
				|| effectNewPieceImage == null 
				|| effectPieceBrightImage == null) {
				UnityEngine.Debug.LogError("アセットの設定が不正です");
				yield break;
			}

			long newPieceId = panelInfo.newItemId;

			PieceImageConfig targetImageConfig = this.pieceImageConfigs.Find(each => each.itemId == newPieceId);

			// If no config matches the new item id, the coroutine stops and no piece image is
			// turned on.
			if (targetImageConfig == null) {
				yield break;
			}

			effectObj.transform.position = targetImageConfig.pieceImage.gameObject.transform.position;

			effectNewPieceImage.sprite = targetImageConfig.pieceImage.sprite;
			effectPieceBrightImage.sprite = targetImageConfig.brightSpriteImage;

			effectAnimation.Play();
			// Polls once per frame until the effect finishes, then swaps the effect for the real
			// piece image.
			while(effectAnimation.isPlaying)
			{
				yield return null;
			}
			GameObject.Destroy(effectObj);
			targetImageConfig.pieceImage.gameObject.SetActive(true);
		}

		/// <summary>
		///  キャンセル
		/// </summary>
		/// <returns>The cancel.</returns>
		private Action OnCancel()
		{
			Action call = () =>
			{
				OutingBrain.Instance.fsm.GoIdle();
			};

			return call;
		}

		/// <summary>
		/// 完了時の処理
		/// </summary>
		/// <returns>The complete action.</returns>
		private Action OnComplete()
		{
			
			Action call = () =>
			{
				// The URL is built the same way as the rabbit's exchange URL. The state machine
				// goes back to idle only when the web view closes.
				string url = "uniwebview://link?url=" + GlobalSettings.ApiEndPointUrl + actionUrl;
				UrlSchemeUtil.Execute(url, () => {
					OutingBrain.Instance.fsm.GoIdle();
				}, true);
			};

			return call;
		}
	}

	/// <summary>
	/// Links a piece's item id to its image in the panel and to the bright sprite used in the
	/// reveal effect.
	/// </summary>
	[Serializable]
	public class PieceImageConfig {

		/// <summary>
		/// パズルピースのアイテムID
		/// </summary>
		public long itemId;


		/// <summary>
		/// パズルピースの通常時の画像
		/// </summary>
		public Image pieceImage;

		/// <summary>
		/// パズルピースの光輝時の画像
		/// </summary>
		public Sprite brightSpriteImage;
	}
}
