/*
 * Popup whose cover property returns null, so no shared PopupCover is shown. Clicking its own
 * coverView image after it goes idle closes it with the cover action.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;

namespace Selririx.Pocoran.Controllers.Common
{
	/// <summary>
	/// 自分の中にカバーを持つポップアップ. 共通のカバーは使わず、自分のカバーを押すとカバーのアクションで閉じる
	/// </summary>
	public class BasePopupWithCover : BasePopup
	{
		public Image coverView;

		private bool isCoverObserved;

		protected override PopupCover cover
		{
			get { return null; }
		}

		protected override void OnIdle()
		{
			base.OnIdle();
			// The flag ensures a single subscription however often OnIdle runs; the subscription
			// ends with coverView.
			if (isCoverObserved || coverView == null) return;
			isCoverObserved = true;
			coverView.OnPointerClickAsObservable()
				.Subscribe(_ => OnCoverClicked())
				.AddTo(coverView);
		}
	}
}
