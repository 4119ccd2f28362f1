/*
 * Stamp book cell for a coordinate snap rank-in entry. Init wires the message and thumbnail
 * buttons to open the entry's action URL. UpdateParam fills the message and time from the scroll
 * row and resizes the speech bubble. A flag blocks a second open until the URL handler reports
 * completion.
 */
using UnityEngine;
using UnityEngine.UI;

using Selririx.Pocoran.Models;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Util;
using Selririx.Framework;

namespace Selririx.Pocoran.Controllers.StampItemCell
{
    public class CoordinateSnapRankInItemCell : StampCellBase
	{
		private StampView view;

		/// <summary>
		/// 吹き出し
		/// </summary>
		[SerializeField]
		private RectTransform message;
		/// <summary>
		/// メッセージ
		/// </summary>
		[SerializeField]
		private Text messageText;
		/// <summary>
		/// 日付と時間
		/// </summary>
		[SerializeField]
		private Text messageTime;
        /// <summary>
        /// アクションボタン
        /// </summary>
        [SerializeField]
        private UICommonButton button;
		/// <summary>
		/// 吹き出しの基準となる高さ
		/// </summary>
		[SerializeField]
		private int baseMessageHeight;
        /// <summary>
        /// サムネイル画像
        /// </summary>
        [SerializeField]
        private UICommonButton thumbButton;
        /// <summary>
        /// Set on every UpdateParam. Both buttons get a condition that is false while this is null
        /// or empty.
        /// </summary>
        private string actionUrl;

        /// <summary>
        /// True from the moment a URL is handed to UrlSchemeUtil until its completion callback
        /// runs.
        /// </summary>
        private bool isSnapPopupShown = false;

		public override void Init (StampView view)
		{
			this.view = view;
            button.SetAction(_=>OnOpenActionUrl(), () => !string.IsNullOrEmpty(actionUrl));
            thumbButton.SetAction(_ => OnOpenActionUrl(), () => !string.IsNullOrEmpty(actionUrl));
        }

		public override void UpdateParam (int idx)
		{
            StampBookScrollData data = view.BookScroll.ScrollData[idx];
			messageText.text = data.Result.message;
			messageTime.text = data.Result.stampedAt.ToShortTimeString();
            actionUrl = data.Result.actionUrl;

			// メッセージ本文の高さで吹き出しの大きさを変更する 本文の高さ + マージン + 基準となる高さ
			var margin = StampConst.BookMessageMargin;
            var messageWidth = this.message.sizeDelta.x;


            // The width is kept and only the height varies. For example, a preferred height of 40,
            // margin.y of 10 and a base of 30 give a bubble 80 high.
            float messageHeight = messageText.preferredHeight + margin.y + baseMessageHeight;

            message.sizeDelta = new Vector2(messageWidth, messageHeight);

		}

        private void OnOpenActionUrl()
        {
            if (string.IsNullOrEmpty(this.actionUrl)) return;
            if (isSnapPopupShown) {
                return;
            }
            // The flag is set before Execute, so a second tap during the call returns early.
            isSnapPopupShown = true;
            UrlSchemeUtil.Execute (this.actionUrl, () => {
                isSnapPopupShown = false;
            });
        }
	}
}
