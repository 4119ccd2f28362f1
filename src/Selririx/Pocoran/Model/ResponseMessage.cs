/*
 * Wraps one server message dictionary and runs its quest handlers when the game is idle. `Execute`
 * registers a task with `IdleTaskManager`, which starts a coroutine. The coroutine runs the
 * achieved, unlocked and in-progress quest handlers in that order and waits for each one. Then it
 * sets `finished`, which the idle task polls as its completion condition.
 */
namespace Selririx.Pocoran.Model
{
	using UnityEngine;

	using System;
	using System.Collections;
	using System.Collections.Generic;

	using Selririx.Pocoran.Manager;
	using Selririx.Pocoran.Managers;
	
	[System.Serializable]
	public class ResponseMessage
	{
		bool init = false;
		
		Dictionary<string, object> dict;
		
		public ResponseMessage (object message)
		{
			// A null message is marked finished right away, and `dict` stays null.
			if (message == null) {
				init = true;
				finished = true;
				return;
			}
			
			// A message that is not a string-to-object dictionary also leaves `dict` null.
			dict = message as Dictionary<string, object>;

			init = true;
		}

		public bool IsComplete ()
		{
			if (!init) {
				return false;
			} else if (dict == null || dict.Count == 0) {
				return true;
			}

			return false;
		}

		public void Execute(MonoBehaviour behaviour)
		{
			// The second lambda is the completion check, and it becomes true once `InnerExecute`
			// ends.
			IdleTaskManager.AddAction( () => ExecuteMessage(behaviour), () => finished, IdleTaskManager.Priority.ApiResponseMessage );
		}

		private void ExecuteMessage (MonoBehaviour behaviour)
		{
			behaviour.StartCoroutine (InnerExecute (behaviour));
		}
		
		IEnumerator InnerExecute (MonoBehaviour behaviour)
		{
			// Each handler is awaited before the next one starts, so achieved-quest popups come
			// before unlocked quests, and in-progress quests come last.
			yield return behaviour.StartCoroutine (new ResponseMessageAchievedQuest ().Execute (dict));
			yield return behaviour.StartCoroutine (new ResponseMessageUnlockedQuest ().Execute (dict));
			yield return behaviour.StartCoroutine(new ResponceMessageInProgressQuest().Execute(dict));
			finished = true;
		}

		[System.NonSerialized]
		bool finished = false;
	}
}
