/*
 * Hands its scene-configured messages to the tutorial message manager. It marks itself complete
 * when the manager reports either an error or the end, then calls the matching callback. Show
 * resets completion first, so IsComplete reflects only the latest run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// ナビキャラに順に話させるメッセージ(シーンで設定). Show で表示し、読み終えると完了
	/// </summary>
	public class NaviMessageObject : MonoBehaviour
	{
		public List<NaviMessageModel> messages = new List<NaviMessageModel>();

		private bool isComplete;

		public bool IsComplete()
		{
			return isComplete;
		}

		/// <summary>メッセージを表示する. 読み終えたら success、失敗したら failure</summary>
		public void Show(Action success, Action<Exception> failure)
		{
			isComplete = false;
			TutorialMessageManager.Instance.Init(messages, error =>
			{
				isComplete = true;
				if (failure != null)
				{
					failure(error);
				}
			}, () =>
			{
				isComplete = true;
				if (success != null)
				{
					success();
				}
			});
		}
	}
}
