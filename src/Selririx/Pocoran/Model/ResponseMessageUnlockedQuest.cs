/*
 * Handles the `unlockedQuests` entry. It plays the start animation when any quest is listed, shows
 * the popup cover under its `Key`, and then shows each quest's detail one at a time through
 * callbacks. When the queue is empty, it hides the cover and sets `finished`.
 */
namespace Selririx.Pocoran.Model
{
	using UnityEngine;
	
	using System;
	using System.Collections;
	using System.Collections.Generic;
	
	using Selririx.Framework;
	using Selririx.Pocoran.Controllers.Common;
	using Selririx.Pocoran.Manager;
	using Selririx.Pocoran.Managers;
	using Selririx.Pocoran.Models;

	public class ResponseMessageUnlockedQuest : ResponseMessageBase<QuestModel[]>
	{
		public override string Key {
			get {
				return "unlockedQuests";
			}
		}
		
		bool finished = false;
		protected override bool IsComplete {
			get {
				return finished;
			}
		}
		
		protected override void Execute ()
		{
			var queue = new Queue<QuestModel> ();
			
			foreach (var item in data) {
				queue.Enqueue (item);
			}
			
			Action close = () => {
				PopupCover.Instance.Show (Key);
				Invoke(queue);
			};
			
			// An empty list skips the animation, and `close` runs at once, so the cover is shown
			// and hidden right away.
			if (queue.Count > 0) {
				QuestManager.Instance.PlayStartAnimation (close);
			} else {
				close.Invoke ();
			}
		}
		
		private void Invoke (Queue<QuestModel> queue)
		{
			if (queue.Count == 0) {
				finished = true;
				PopupCover.Instance.Hide (Key);
			} else {
				var item = queue.Dequeue ();
				// The next detail is shown only from inside the previous detail's callback.
				QuestManager.Instance.ShowDetail (item, () => {
					Invoke (queue);
				});
			}
		}
	}
}
