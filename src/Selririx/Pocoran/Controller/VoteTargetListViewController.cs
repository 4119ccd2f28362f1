/*
 * Shows the vote popup for one contest round. The entries are split into pages, one page prefab
 * per page is laid out side by side in a horizontal content area, and each page reports the entry
 * the user chose. Once every page has reported, all chosen entry IDs go out in one vote request.
 * On success the owned commodity count is updated and a candy may be presented; on failure an
 * alert is shown. Both paths play the close animation, call onClosed and destroy the popup.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DG.Tweening;
using Selririx.Framework;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
	public class VoteTargetListViewController : CustomMonoBehaviour
	{
		[SerializeField]
		private RectTransform contentsRect;
		[SerializeField]
		private VoteTargetListPageController voteTargetListPagePrefab;
		[SerializeField]
		private ContestRoundUIController roundUI;
		[SerializeField]
		private Text pageText;
		[SerializeField]
		private Animation popupAnimation;
		[SerializeField]
		private string openAnimation;
		[SerializeField]
		private string closeAnimation;
		[SerializeField]
		private Text titleText;
		/// <summary>
		/// When true, a candy is presented on the client side whenever the vote response carries no
		/// item model.
		/// </summary>
		[SerializeField]
		private bool isRegardNullResponseCandy;
		[SerializeField]
		private Image separatorLineImage;
		[SerializeField]
		private Image separatorEndImage;

		// コンテスト投票ID
		private long _contestVoteId;

		// コンテストエントリーID
		private List<long> _contestEntryIds = new List<long>();

		/// <summary>
		/// Clears earlier choices and stores the vote ID. _contestEntryIds then gets one ID per
		/// completed page, so its count is also the index of the page being shown.
		/// </summary>
		public void Initialize(ContestState contestState, VotePrepareResult votePrepareResult, Action onClosed, VoteSettingComponent setting)
		{
			// コンテスト名を表示
			titleText.text = contestState.contest.contestName;

			// 区切り線の色を設定
			separatorLineImage.color = setting.SeparatorLineColor;
			separatorEndImage.color = setting.SeparatorLineColor;
			
			// エントリーリストを1ページ当たりの人数で分割する
			_contestEntryIds.Clear();
			
			_contestVoteId = votePrepareResult.contestVoteId;
			
			// ラウンド情報を反映
			roundUI.SetRound(contestState.round, setting);

			var totalCount = votePrepareResult.entries.Length;

			// ページ数
			var pageCount = Mathf.CeilToInt(totalCount / (float) VoteTargetListPageController.maxCountPerPage);
			
			var chunkedEntries = new List<VoteEntry>[pageCount];
			
			// 1ページのリスト追加数
			var addCount = VoteTargetListPageController.maxCountPerPage;
			
			var entries = votePrepareResult.entries.ToList();

			var startIndex = 0;
			for (var i = 0; i < pageCount; i++) {

				// Only the final page is shortened. Example: with 12 entries and a page size of 5,
				// startIndex 10 + 5 exceeds 12, so addCount becomes 2, giving pages of 5, 5 and 2.
				addCount = startIndex + addCount <= entries.Count ? addCount : entries.Count - startIndex;
				var rangeData = entries.GetRange(startIndex, addCount);
				chunkedEntries[i] = rangeData;
				
				startIndex += addCount;
			}
			
			// contentがコンテンツ内容に伸びてからサイズを取得したいので1フレーム待たせる
			CoroutineCommon.WaitForOneFrame(() => {
				
				// 横サイズを取得したいので、contentRectからLayoutElementをとりpageCount * widthの値を代入する
				var contentLayoutElement = contentsRect.gameObject.GetComponent<LayoutElement>();
				if (contentLayoutElement) {
					// The content's minimum width becomes pageCount times contentsRect's width, so
					// the pages sit side by side. The one-frame wait lets that width settle first.
					contentLayoutElement.minWidth = contentsRect.rect.width * pageCount;
				}

				// ページ数の表示を初期化
				pageText.text = "1/" + pageCount;
				for (var i = 0; i < pageCount; i++) {
					var pageController = Instantiate(voteTargetListPagePrefab);
					pageController.gameObject.transform.SetParent(contentsRect.gameObject.transform);
					pageController.transform.localScale = Vector3.one;
					pageController.Initialize(chunkedEntries[i].ToArray());
					
					// Each page's completion adds its chosen entry ID. The request is sent only
					// once the count reaches pageCount: with 3 pages, the third completion sends
					// all three IDs.
					pageController.OnCompleteSubjectAsObservable.Subscribe(voteEntry => {
						_contestEntryIds.Add(voteEntry.contestEntryId);
			
						if (_contestEntryIds.Count >= pageCount) {
							// Request
							var dao = new VoteDao();
							dao.Request(contestState.round.contestRoundId, _contestVoteId, _contestEntryIds.ToArray(),
																																																																																																																																					( response ) => {
								
								// 閉じるアニメーションを流す
								CloseAnime( () => {
									// レスポンスから使用後の所持数を取得して反映
									var spentCommodity = response.spentCommodities.First();
									// Only the first spent commodity is used; the owned commodity
									// with the same item ID supplies the new quantity.
									var count = response.ownedCommodities.Find( ( e ) => {
										return e.itemId == spentCommodity.itemId;
									} );
									OwnedItemManager.Instance.SetCommodityCount( count.itemId, count.quantity );
									
									// アイテムが付与された場合はプレゼントする
									ItemModel candyModel = response.GetItemModel<ItemModel>();
									if (candyModel != null) {
										var position = OutingPlayerManager.Instance.GetMyPlayerPosition();
										CollectibleManager.Instance.GetItemToPresent<ItemModel>( position, candyModel.GetItemId(), 1, null, true );
									}
									
									// 0キャンディーで投票できる場合アイテムが出ない時がある。出なかったらクライアントに出すようにするフラグ
									if(isRegardNullResponseCandy && candyModel == null)
									{
										var position = OutingPlayerManager.Instance.GetMyPlayerPosition();
										CollectibleManager.Instance.GetCandyPresent( position, 1, null);									
									}
																								
									onClosed.Call();
									
									// ポップアップをClose
									Destroy(base.gameObject);
								});
			
							}, ( error ) => {
								
								var closeAnimation = new Action(() => {
									AlertManager.Instance.ShowAlert("通信に失敗しました", false);
									
									onClosed.Call();
				
									// ポップアップをClose
									Destroy(base.gameObject);
								});
								
								// 閉じるアニメーションを流す
								CloseAnime(closeAnimation);
							});
						} else {
							// ページ遷移の処理
							pageText.text = (_contestEntryIds.Count + 1) + "/" + pageCount;
							// Otherwise the content slides left by a fixed 1080 units over 0.3
							// seconds, relative to where it is now, and the text moves on.
							// Example: after 1 of 3 choices it reads 2/3.
							contentsRect.transform.DOLocalMoveX(-1080.0f, 0.3f).SetRelative();
						}
					});
				}

				// 開くアニメーションを流す
				OpenAnime();
			});
		}
		
		public void OpenAnime(Action onComplete = null)
		{
			this.popupAnimation.Play(this.openAnimation);
			// Unlike CloseAnime, the callback runs right after Play starts and does not wait for
			// the animation to finish.
			onComplete.Call();
		}
		
		public void CloseAnime(Action onComplete = null)
		{
			this.popupAnimation.Play(this.closeAnimation);
			
			// アニメーションの再生終了を待ってコールバックを呼ぶ
			CoroutineCommon.WaitForCondition(() => !popupAnimation.isPlaying, () => {
				onComplete.Call();
			});
		}
	}
}
