/*
 * Fills one page of vote target items so that only one vote on the page goes through. Initialize
 * binds entries to items in order and gives each button a check that allows a click only while
 * IsButtonClicked is false. The first click from any button sets that flag, and the first
 * completed vote is forwarded to OnCompleteSubjectAsObservable.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Controller;
using UniRx;
using System.Linq;
using System;

namespace Selririx.Pocoran.Controller
{
	public class VoteTargetListPageController : Selririx.Framework.CustomMonoBehaviour
	{
		[SerializeField]
		[Tooltip("必ずmaxCountPerPageの数と要素数を揃えること")]
		List<VoteTargetListItemController> voteTargetListItems;

		readonly Subject<VoteEntry> onComplete = new Subject<VoteEntry>(); 
		public IObservable<VoteEntry> OnCompleteSubjectAsObservable { get { return onComplete; } }

		public static int maxCountPerPage = 3;

		public bool IsButtonClicked { get; set; }

		/// <summary>
		/// ページ内の初期化.
		/// </summary>
		/// <remarks>
		/// Inspectorで設定されるVoteTargetListItemControllerの数と
		/// 引数のvoteEntories.lengthが異なる場合も挙動を決めておく
		/// 通常のAPI Responseでは、voteEntoriesの要素数は、
		/// maxCountPerPage(=VoteTargetListItem) <= entries.length
		/// であるため、通常のケースではunderと異常系の対応をしておく程度でいいかもしれない
		/// </remarks>
		public void Initialize(VoteEntry[] voteEntories)
		{
			//	Inspectorのmax数と異なる場合はエラー
			if (maxCountPerPage != voteTargetListItems.Count) {
				// A mismatch with maxCountPerPage leaves every item untouched, and no streams are
				// subscribed.
				Debug.LogWarning("Unity Inspector Setting was invalid.");
				return;
			}

			//	VoteButtonをクリックしたことを判断するためのリスト
			var onClickSubjectList = new List<IObservable<VoteEntry>>();
			var onCompleteSubjectList = new List<IObservable<VoteEntry>>();

			for (var i = 0; i < voteTargetListItems.Count; i++) {
				VoteTargetListItemController controller = voteTargetListItems[i];
				// Slots past the last entry are blanked. With 2 entries and 3 items, i = 2 gives 1
				// < 2, so the third item is emptied.
				if (voteEntories.Length -1  < i  ) {
					Debug.LogWarning("response data was invalid. api response data shortage.");
					//	空コンテンツ
					controller.Initialize(null , null);
					continue;
				}

				var entory = voteEntories[i];
				controller.Initialize( entory, () =>  IsButtonClicked == false);

				onClickSubjectList.Add(controller.voteButton.OnClickSubjectAsObservable);
				onCompleteSubjectList.Add(controller.voteButton.OnCompleteSubjectAsObservable);
			}

			// FirstOrDefault takes only the first click from the merged buttons; AddTo disposes
			// the subscription when this page's GameObject is destroyed.
			Observable.Merge(onClickSubjectList)
				.FirstOrDefault() // イベント発生がない場合は、nullが降ってくる
				.Subscribe(_ => IsButtonClicked = true)
				.AddTo(gameObject);

			Observable.Merge(onCompleteSubjectList)
				.FirstOrDefault()
				.Subscribe(voteEntory => onComplete.OnNext(voteEntory))
				.AddTo(gameObject);
		}




	}
}
