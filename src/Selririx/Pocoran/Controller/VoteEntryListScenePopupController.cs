/*
 * Contest popup shown while entries are open. Open fills the title, round subtitle, colors and
 * round UI from the contest state and settings. It writes the vote start time in Japanese and
 * plays the open animation. The back button calls Close, which plays the close animation and then
 * calls onClose and destroys the popup.
 */
using System;
using System.Globalization;
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// エントリー期間中のコンテスト会場ポップアップ. 受付中のラウンドと締め切りを知らせる
	/// </summary>
	public class VoteEntryListScenePopupController : CustomMonoBehaviour
	{
		const string SubtitleTemplate = "第{0}回 {1}";
		const string ContentTemplate = "ただいまコーデのエントリーを受付中です。\n投票は、{0}からです。";

		public Animation popupAnimation;
		public string openAnimation;
		public string closeAnimation;

		public UICommonButton backButton;

		public ContestRoundUIController roundUI;

		public Text titleText;
		public Text subtitleText;
		public Text contentText;

		public Image endLine;

		public void Open(ContestState contestState, Action onClose, VoteSettingComponent setting)
		{
			titleText.text = contestState.contest.contestName;
			// Round number and name fill the template: round 3 named Spring gives 第3回 Spring.
			subtitleText.text = string.Format(SubtitleTemplate, contestState.round.round, contestState.round.contestRoundName);
			subtitleText.color = setting.HeaderLeftNameColor;
			endLine.color = setting.SeparatorLineColor;
			if (roundUI != null) {
				roundUI.SetRound(contestState.round, setting);
			}

			// Japanese culture with the Japanese calendar is used for the vote start text. The
			// false argument ignores user overrides of that culture.
			CultureInfo ci = new CultureInfo("ja-JP", false);
			ci.DateTimeFormat.Calendar = new JapaneseCalendar();
			// dddd gives the weekday name and the full-width colon is copied as is, so the text
			// reads weekday, の, then 24-hour time.
			contentText.text = string.Format(ContentTemplate, contestState.round.VoteStartAt.ToString("ddddのHH：mm", ci));

			// Back replaces any earlier button action and calls Close with the same onClose.
			backButton.SetAction(b => Close(onClose));
			popupAnimation.Play(openAnimation);
		}

		public void Close(Action onClose)
		{
			// onClose runs, and the object is destroyed, only after the close animation has
			// stopped playing.
			popupAnimation.Play(closeAnimation);
			CoroutineCommon.WaitForCondition(() => popupAnimation.isPlaying == false, () => {
				onClose.Call();
				Destroy(gameObject);
			});
		}
	}
}
