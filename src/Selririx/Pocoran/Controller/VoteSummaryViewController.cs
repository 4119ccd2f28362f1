/*
 * Shows the popup for the aggregation phase of a contest round. Initialize fills the title, a
 * subtitle with the round number and name, the colours from VoteSettingComponent and a body text
 * with the result start time, then opens the popup. Close plays the close animation and, once it
 * has finished, calls onClose and destroys the popup object.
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
	public class VoteSummaryViewController : CustomMonoBehaviour
	{
		const string SubtitleTemplate = "第{0}回 {1}";
		const string ContentTemplate = "現在、投票数の集計を行っております。\n結果発表は、{0}からです。";

		public Animation popupAnimation;
		public string openAnimation;
		public string closeAnimation;

		public UICommonButton backButton;
		public UICommonButton helpButton;

		public Text titleText;
		public Text subtitleText;
		public Text contentText;

		public Image endLine;

		private string helpURL;

		public void Initialize(ContestState contestState, Action onClose, VoteSettingComponent setting, string helpURL) 
		{  
			//	コンテスト名
			titleText.text = contestState.contest.contestName;
			this.helpURL = helpURL;

			//	ヘッド部テキスト
			subtitleText.text = string.Format(SubtitleTemplate,contestState.round.round,contestState.round.contestRoundName);

			//	カラー変更
			subtitleText.color = setting.HeaderResultNameColor;
			endLine.color = setting.SeparatorLineColor;

			//	日ずけ変換
			CultureInfo ci = new CultureInfo("ja-JP", false);
			// The ja-JP culture with JapaneseCalendar formats ResultStartAt as the weekday name
			// plus hour and minute for the body text.
			ci.DateTimeFormat.Calendar = new JapaneseCalendar();

			contentText.text = string.Format(ContentTemplate,contestState.round.ResultStartAt.ToString("ddddのHH：mm", ci));

			//	ポップアップ表示
			Open(onClose);
		}

		public void Open(Action onClose)
		{
			backButton.SetAction(b => Close(onClose));
			helpButton.SetAction(b =>  {
				// Help closes the popup first and only then runs the help URL, passing onClose on
				// to it.
				Close(() => {
					UrlSchemeUtil.Execute(helpURL , onClose, true);
				});
			});
			popupAnimation.Play(openAnimation);
		}

		public void Close(Action onClose)
		{
			popupAnimation.Play(closeAnimation);
			// Destruction waits until the close animation stops playing, so the animation is not
			// cut off.
			CoroutineCommon.WaitForCondition(() => popupAnimation.isPlaying == false, () => {
				onClose.Call();
				Destroy(gameObject);
			});
		}
	}
}
