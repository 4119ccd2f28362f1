/*
 * Handles the `inProgressQuests` entry of a server message. It shows the progress of every listed
 * quest only when the current scene name contains Room, Garden or field and no beginner navigation
 * or tutorial state applies. Otherwise it discards the list. `finished` is set on every path,
 * which the base class waits for.
 */
namespace Selririx.Pocoran.Model
{
	using UnityEngine;
	
	using System;
	using System.Collections;
	using System.Collections.Generic;

	using Selririx.Framework;
	using Selririx.Pocoran.Manager;
	using Selririx.Pocoran.Controller;
	using Selririx.Pocoran.Managers;
	using Selririx.Pocoran.Models;
	using Selririx.Pocoran.Utils;
	
	public class ResponceMessageInProgressQuest : ResponseMessageBase<InProgressQuestModel[]>
	{
		public override string Key {
			get {
				return "inProgressQuests";
			}
		}

		bool finished = false;
		protected override bool IsComplete {
			get {
				return finished;
			}
		}
		
		protected override void Execute()
		{
			// A missing or empty array finishes at once, without looking at the scene.
			if (data == null || data.Length <= 0)
			{
				finished = true;
				return;
			}
			
			var queue = new Queue<InProgressQuestModel>();
			for (int i=0; i<data.Length; i++) {
				queue.Enqueue(data[i]);
			}
			Invoke (queue);
		}
		
		/// <summary>
		/// Runs the protected `Execute` from outside, using whatever `data` already holds.
		/// </summary>
		public void ExecuteForce ()
		{
			Execute ();
		}

		private void Invoke(Queue<InProgressQuestModel> queue) {
			if (queue.Count > 0) {
				
				bool IsShowCheck = true;
				string currentScene = SingletonMonoBehaviour<SceneManager>.Instance.currentScene.SceneName;
				
				// The scene names are matched as case-sensitive substrings, with "field" in lower
				// case. For example, "MyRoomScene" matches.
				if( !(currentScene.Contains( "Room") ||
				      currentScene.Contains( "Garden") ||
				      currentScene.Contains( "field")))
				{
					IsShowCheck = false;
				}

				if( IsShowCheck )
				{
					bool isExistBeginnerNavi = SingletonMonoBehaviour<SceneManager>.Instance.currentScene.info.ContainsKey( "beginner_navi");
					// Any of these tutorial or navigation states suppresses the display.
					if (Tutorial.Is(101, -1, Tutorial.Operator.Equal) || isExistBeginnerNavi || Tutorial.IsNewFieldTutorial() || Tutorial.IsNewGachaTutorial() ) {
						IsShowCheck = false;
					}
				}

				if( IsShowCheck )
				{
					// All quests are shown in one pass with a null callback, so `finished` is set
					// right after and does not wait for the user.
					while( queue.Count > 0 ) {
						QuestManager.Instance.QuestProgress.Show(queue.Dequeue(), null, true);
					}
					finished = true;
				} else {
					queue.Clear();	// 保持値を破棄
					finished = true;
				}

			} else {
				finished = true;
			}
		}
	}
}
