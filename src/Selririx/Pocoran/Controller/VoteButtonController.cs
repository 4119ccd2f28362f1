/*
 * Vote button. A click publishes the entry on OnClickSubjectAsObservable at once. It publishes the
 * entry on OnCompleteSubjectAsObservable after the vote animation ends, or right away if no
 * animation or clip name is set.
 */
using System;
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Utils;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// 投票ボタン. 押されたら投票演出を流し、終わったら投票先を知らせる
	/// </summary>
	public class VoteButtonController : CustomMonoBehaviour
	{
		[SerializeField]
		UICommonButton button;
		[SerializeField]
		Animation voteAnimation;
		[SerializeField]
		string voteAnimationName;

		readonly Subject<VoteEntry> onClick = new Subject<VoteEntry>();
		readonly Subject<VoteEntry> onComplete = new Subject<VoteEntry>();

		public IObservable<VoteEntry> OnClickSubjectAsObservable { get { return onClick; } }
		public IObservable<VoteEntry> OnCompleteSubjectAsObservable { get { return onComplete; } }

		public void Initialize(VoteEntry voteEntry, Func<bool> onClickTerm)
		{
			// The button acts only while the second lambda holds: the entry is non-null and
			// onClickTerm exists and returns true.
			button.SetAction(b => {
				onClick.OnNext(voteEntry);
				if (voteAnimation == null || string.IsNullOrEmpty(voteAnimationName)) {
					onComplete.OnNext(voteEntry);
					return;
				}
				voteAnimation.Play(voteAnimationName);
				// Completion waits until the animation is no longer playing, so subscribers get
				// the entry after the effect instead of on click.
				CoroutineCommon.WaitForCondition(() => voteAnimation.isPlaying == false, () => onComplete.OnNext(voteEntry));
			}, () => voteEntry != null && onClickTerm != null && onClickTerm());
		}
	}
}
