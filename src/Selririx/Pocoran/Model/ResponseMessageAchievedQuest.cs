/*
 * Handles the `achievedQuests` entry by clearing quests one at a time. Each `QuestManager.Clear`
 * callback dequeues the next quest. During tutorial or beginner navigation states, quests are
 * skipped unless either story check passes. When the queue is empty, it sets `finished`, sets the
 * thanks flag if any quest had kind "punyu", and hides the popup cover.
 */
namespace Selririx.Pocoran.Model
{
	using UnityEngine;
	
	using System.Collections;
	using System.Collections.Generic;
	
	using Selririx.Framework;
	using Selririx.Pocoran.Manager;
	using Selririx.Pocoran.Managers;
	using Selririx.Pocoran.Models;

	public class ResponseMessageAchievedQuest : ResponseMessageBase<QuestModel[]>
	{
		public override string Key {
			get {
				return "achievedQuests";
			}
		}
		
		protected override void Execute ()
		{
			var queue = new Queue<QuestModel> ();
			
			foreach (var item in data) {
				queue.Enqueue (item);
			}
			
			// Only this first call passes `isFirst` as true; the calls that follow use the default
			// false.
			Invoke (queue, true);
		}

		bool finished = false;
		bool punyuQuestClear = false;
		protected override bool IsComplete {
			get {
				return finished;
			}
		}
		
		void Invoke (Queue<QuestModel> queue, bool isFirst = false)
		{
			if (queue.Count == 0) {
				finished = true;
				//パンするクエストが終わったら通常プレイ時のサムクレジット制御。
				if(punyuQuestClear) {
					// The flag is set when any dequeued quest had kind "punyu", even one that was
					// skipped.
					Controller.PunyuQuestRecord.Instance.SetThunksFlag(true);
				}
				// Hidden without a key, unlike the unlocked-quest handler, which passes its `Key`.
				Controllers.Common.PopupCover.Instance.Hide();
			} else {
				bool isExistBeginnerNavi = SingletonMonoBehaviour<SceneManager>.Instance.currentScene.info.ContainsKey( "beginner_navi");
				var item = queue.Dequeue();
				if(item.kind == "punyu")
					punyuQuestClear = true;

				bool IsShowCheck = true;
				if( Tutorial.Is(101, -1, Tutorial.Operator.Equal) || isExistBeginnerNavi || Tutorial.IsNewFieldTutorial() || Tutorial.IsNewGachaTutorial() )
				{
					IsShowCheck = false;
					
					// Either story check lets the quest show even while a tutorial state is
					// active.
					if( UserDataManager.Instance.GetStory(103).PackageId == 1030003 ||
					   UserDataManager.Instance.GetStory(104).PackageId >= 1040005 )
					{
						IsShowCheck = true;
					}
				}

				if( IsShowCheck )
				{
					// The next quest is handled only from inside `Clear`'s callback, so each quest
					// shows after the previous one is done.
					QuestManager.Instance.Clear (item, () => {
						this.Invoke (queue);
					}, isFirst);
				}
				else
				{
					// Skipped quests move on at once, without waiting.
					Invoke( queue );
				}
			}
		}
	}
}
