/*
 * Runs tutorial stories. Init splits the supplied StoryModel list into momentary and normal lists
 * and links every package, message and finger back to its owners. MomentaryStoryCheck plays the
 * messages of the first playable momentary story. NormalStoryCheck picks a playable, in-period
 * normal story, makes it current, saves its package id and then shows messages, quest screens and
 * finger guides. Key and used-item events end the current package through PackageEnd, which saves
 * the next package id and calls NormalStoryCheck again once the story is complete.
 */
namespace Selririx.Pocoran.Manager
{
	using System;
	using Common;
	using Controllers.Common;
	using Framework;
	using Models;
	using Pocoran.Util;
	using Model;
	using Managers;
	using System.Collections.Generic;

	/// <summary>ストーリー管理</summary>
	public class TutorialStoryManager
		: ApplicationMonoBehaviour<TutorialStoryManager>
	{
		/// <summary>
		/// Filled by Init in input order; every lookup uses Find, so the earliest qualifying story
		/// wins when several match.
		/// </summary>
		public List<StoryModel> normalStory = new List<StoryModel>();
		public List<StoryModel> momentalyStory = new List<StoryModel>();

        /// <summary>
        /// The normal story being guided; set by NormalStoryCheck and CheckAlreadyEndStory, cleared
        /// by CheckAlreadyEndStory and on a message error in PackageEnd. While it is null, key
        /// events just complete.
        /// </summary>
        private StoryModel current;
        public StoryModel CurrentStory => current;

        private bool isShowFlowerbed;
        public bool IsShowFlowerbed
        {
            get
            {
                return isShowFlowerbed;
            }
            set
            {
                isShowFlowerbed = value;
            }
        }

        private bool isStartShinka;
        public bool IsStartShinka
        {
            get
            {
                return isStartShinka;
            }
            set
            {
                isStartShinka = value;
            }
        }

        private bool isCheckAlreadyEndStory;
        public bool IsCheckAlreadyEndStory
        {
            get
            {
                return isCheckAlreadyEndStory;
            }
            set
            {
                isCheckAlreadyEndStory = value;
            }
        }

        private bool isUserVisit;
        public bool IsUserVisit
        {
            get
            {
                return isUserVisit;
            }
            set
            {
                isUserVisit = value;
            }
        }

        /// <summary>
        /// Rebuilds both lists from scratch, so a null or empty infos leaves no stories at all.
        /// </summary>
        public void Init( List<StoryModel> infos)
		{
			this.normalStory.Clear();
			this.momentalyStory.Clear();
			if( infos != null)
			{
				for( int i = 0, max = infos.Count; i < max; i++)
				{
					var info = infos[i];
					if( info.Momentary)
					{
						this.momentalyStory.Add( info);
					}
					else
					{
						this.normalStory.Add( info);
					}
					// Back-links let each package, message and finger reach its story (and each
					// message and finger its package) without searching the lists.
					if( info.packages != null)
					{
						foreach( var package in info.packages)
						{
							package.story = info;
							if( package.messages != null)
							{
								foreach( var message in package.messages)
								{
									message.story = info;
									message.package = package;
								}
							}
							if( package.fingers != null)
							{
								foreach( var finger in package.fingers)
								{
									finger.story = info;
									finger.package = package;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>瞬間ストーリーがあれば表示する</summary>
		public void MomentaryStoryCheck( Action onComplete, Action<Exception> onError, bool blur = false)
		{
			// Momentary stories have no period check; only IsPlayable decides, and only the first
			// playable one is shown per call.
			var info = this.momentalyStory.Find( a => a.IsPlayable);
			if( info == null)
			{
				if( onComplete != null)
				{
					onComplete();
				}
				return;
			}
			var package = info.GetCurrentPackage();
			// The shown package's own id is saved only after its messages finish, and onComplete
			// runs only after that save succeeds.
			TutorialMessageManager.Instance.Init( package.Messages, onError, () =>
			{
				info.GetUserData().SetStoryPackageId( package.PackageId, onComplete, onError);
			}, blur);
		}

		/// <summary>ストーリーチェック</summary>
		public void NormalStoryCheck( Action onComplete, Action<Exception> onError)
		{
			Action _onComplete = delegate()
			{
				if (onComplete != null)
				{
					onComplete();
				}
			};
			
			// Story choice depends on the time returned by DateTimeManager, so everything below
			// runs inside its callback.
			ApplicationMonoBehaviour<DateTimeManager>.Instance.GetTime( delegate( DateTime now) {
				StoryModel info = normalStory.Find(a => a.IsPeriod(now) && a.IsPlayable);
				LeftMenu leftMenu = UnityEngine.Object.FindObjectOfType<LeftMenu>();
				if (leftMenu != null && leftMenu.btnStory != null)
				{
					if (GlobalSettings.IsBeta == false)
					{
						leftMenu.btnStory.gameObject.SetActive(false);
					}
					else
					{
						leftMenu.btnStory.gameObject.SetActive(false);
					}
				}

				// Fingers are removed before any branch so old guides never stay on screen; each
				// path that keeps a package re-creates them for it.
				SingletonMonoBehaviour<TutorialFingerManager>.Instance.DestroyFingers();

				if ( info == null)
				{
					_onComplete();
					return;
				}
				// Re-checking the story already in progress only restores its fingers and never
				// replays messages.
				if ( info == current)
				{
					SingletonMonoBehaviour<TutorialFingerManager>.Instance.Init( info.GetCurrentPackage());
					_onComplete();
					return;
				}

				var package = info.GetCurrentPackage();
				UserStoryModel user = info.GetUserData();
				// Messages also play when no story was current, so the first story picked in a
				// session always goes through ShowNormalStoryMessage.
				bool isShowMessage = package.HasMessage || current == null;

                bool isPackageIdChanged = user.PackageId != package.PackageId;

                // True only when moving from a non-welcome-quest story to a welcome-quest one,
                // which makes ShowNormalStoryMessage open the quest popup.
                bool showWelcomeQuestForce = current != null && current.IsWelcomeQuest == false && info.IsWelcomeQuest == true;

				// current is assigned before the save because ShowNormalStoryMessage reads the
				// field rather than taking the story as an argument.
				current = info;
                if (isPackageIdChanged)
				{
					user.SetStoryPackageId( package.PackageId, delegate()
                    {
						if ( isShowMessage)
						{
							this.ShowNormalStoryMessage(delegate()
							{
								SingletonMonoBehaviour<TutorialFingerManager>.Instance.Init( package);
								_onComplete();
							}, onError, showWelcomeQuestForce);
						}
						else
						{
							SingletonMonoBehaviour<TutorialFingerManager>.Instance.Init( package);
							_onComplete();
						}
					}, onError);
				}
				else
				{
					if (isShowMessage)
					{
						this.ShowNormalStoryMessage(delegate()
						{
							SingletonMonoBehaviour<TutorialFingerManager>.Instance.Init( package);
							_onComplete();
						}, onError, showWelcomeQuestForce);
					}
					else
					{
						SingletonMonoBehaviour<TutorialFingerManager>.Instance.Init( package);
                        _onComplete();
					}
				}
			}, delegate( Exception error) {
				
				LeftMenu leftMenu = UnityEngine.Object.FindObjectOfType<LeftMenu>();
            
				if (leftMenu != null && leftMenu.btnStory != null)
				{
					leftMenu.btnStory.gameObject.SetActive(false);
				}
				
				if ( onError != null)
				{
					onError( error);
				}
			});
		}

		/// <summary>
		/// Uses the current story's current package. Welcome-quest stories may show a start
		/// animation, quest detail or popup before or instead of the messages; every path ends in
		/// onComplete, either directly or through the message manager.
		/// </summary>
		public void ShowNormalStoryMessage( Action onComplete, Action<Exception> onError, bool showWelcomeQuestForce = false)
		{
            if (current == null)
            {
                if ( onComplete != null)
                {
					onComplete();
				}
				return;
			}
            
			var package = current.GetCurrentPackage();
			if ( current.IsWelcomeQuest)
			{
				// The beginner quest is matched by number against the story's QuestId; if none
				// matches, nothing is shown and onComplete runs.
				var quest = QuestModel.FindBeginnerQuest( a => a.GetQuestNumber() == current.QuestId);
				if (quest != null)
				{
					// When IsShowStartAnimation returns true no start animation plays here; when
					// false, the animation, then the detail, then the messages run in sequence.
					if ( ApplicationMonoBehaviour<QuestManager>.Instance.IsShowStartAnimation( quest.GetQuestNumber()))
					{
						if (showWelcomeQuestForce)
						{
							ApplicationMonoBehaviour<QuestManager>.Instance.ShowWelcomeQuestScenePopupWithDetail (quest, delegate() {
								if (package.HasMessage)
								{
									TutorialMessageManager.Instance.Init(current.GetCurrentPackage().Messages, onError, onComplete, true);
								}
								else if (onComplete != null)
								{
									onComplete ();
								}
							});
						}
						else
						{
							// Without the forced popup, a package that has messages shows only the
							// messages; the quest detail appears only when there are none.
							if (package.HasMessage)
							{
								TutorialMessageManager.Instance.Init (current.GetCurrentPackage ().Messages, onError, onComplete, true);
							}
							else
							{
								ApplicationMonoBehaviour<QuestManager>.Instance.ShowDetail (quest, onComplete);
							}
						}
					}
					else
					{
						ApplicationMonoBehaviour<QuestManager>.Instance.PlayStartAnimation( delegate()
						{
							ApplicationMonoBehaviour<QuestManager>.Instance.ShowDetail(quest, delegate() {
								if (package.HasMessage)
								{
									TutorialMessageManager.Instance.Init(current.GetCurrentPackage().Messages, onError, onComplete, true);
								}
								else if (onComplete != null)
								{
									onComplete ();
								}
							});
						}, quest.GetQuestNumber());
					}
				}
				else
				{
					if ( onComplete != null)
					{
						onComplete();
					}
				}
			}
			else
			{
				if (package.HasMessage)
				{
					TutorialMessageManager.Instance.Init(current.GetCurrentPackage().Messages, onError, onComplete, true);
				}
				else if (onComplete != null)
				{
					onComplete();
				}
			}
		}

		/// <summary>
		/// Ends the current package when CheckUsedKey accepts the used item ids; a null or finished
		/// story completes immediately.
		/// </summary>
		public void ReceiveNormalUsedKey( List<long> itemIds, Action onComplete)
		{
			Action _onComplete = delegate()
			{
				if (onComplete != null)
				{
					onComplete();
				}
			};
			
			if (current == null || current.IsComplete)
			{
				_onComplete();
			}
			else
			{
				var package = current.GetCurrentPackage();
                if ( package.CheckUsedKey(itemIds))
                {
					PackageEnd(onComplete);
                }
                else
				{
					_onComplete();
				}
			}
		}

		public void ReceiveNormalStoryKey(string key, Action onComplete)
		{
			Action _onComplete = delegate()
			{
				if (onComplete != null)
				{
					onComplete();
				}
			};
			
			if (current == null || current.IsComplete)
			{
				_onComplete();
			}
			else
			{
				var package = current.GetCurrentPackage();
                if ( package.IsEndKey(key))
                {
						// Records an analytics event for the ended package, tagged with the
						// package id, before advancing.
						ColomeGAUtil.LogEventWithCustomDim (ColomeGAEvent.Category.Tutorial.ToString (), ColomeGAEvent.Action.End.ToString (), package.PackageId.ToString ());
						PackageEnd(onComplete);
				}
				else
				{
					_onComplete();
				}
			}
		}
		
		/// <summary>
		/// Expects current to be set. Saves the next package id and then picks one of three paths:
		/// finished story, next package with messages, or next package without them. A failed save
		/// is swallowed and only completes.
		/// </summary>
		public void PackageEnd(Action onComplete)
		{
			Action _onComplete = delegate()
			{
				if (onComplete != null)
				{
					onComplete();
				}
			};
			
			var next = current.GetNextPackage();
			var user = current.GetUserData();
			user.SetStoryPackageId(next.PackageId, delegate()
			{
				SingletonMonoBehaviour<TutorialFingerManager>.Instance.DestroyFingers();
				// Checked after the save, so it reflects the story state with the next package id
				// stored; a finished story plays the closing messages and then asks
				// NormalStoryCheck for the next story.
				if ( current.IsComplete)
				{
					if (next.HasMessage)
					{
						TutorialMessageManager.Instance.Init(next.Messages, delegate(Exception e)
						{
							NormalStoryCheck(_onComplete, es =>
							{
								_onComplete();
							});
						}, delegate()
						{
							NormalStoryCheck(_onComplete, es =>
							{
								_onComplete();
							});
						}, true);
						
					}
					else
					{
						NormalStoryCheck(_onComplete, er =>
						{
							_onComplete();
						});
					}
				}
				else if (next.HasMessage)
				{
					TutorialMessageManager.Instance.Init(next.Messages, delegate(Exception e)
					{
						// If the messages fail, current is cleared so that the next
						// NormalStoryCheck treats the story it picks as new.
						current = null;
						if ( onComplete != null)
						{
							onComplete();
						}
					}, delegate() {
						// Checked again after the messages, since the story may be complete by
						// then; otherwise the next package's fingers are shown.
						if ( current.IsComplete)
						{
							NormalStoryCheck(delegate()
							{
								if ( onComplete != null)
								{
									onComplete();
								}
							}, er =>
							{
								if ( onComplete != null)
								{
									onComplete();
								}
							});
						}
						else
						{
							SingletonMonoBehaviour<TutorialFingerManager>.Instance.Init( next);
							if ( onComplete != null)
							{
								onComplete();
							}
						}
					}, true);
				}
				else
				{
					SingletonMonoBehaviour<TutorialFingerManager>.Instance.Init( next);
					if ( onComplete != null)
					{
						onComplete();
					}
				}
			}, error => { _onComplete (); });
		}

		/// <summary>
		/// onComplete and onError are passed to every normal story, with the argument order
		/// swapped; this method never invokes them itself.
		/// </summary>
		public void ReceiveFlowerNotification(long flowerId, Action onComplete, Action<Exception> onError)
		{
			this.normalStory.ForEach(a => a.ReceiveFlowerNotification(flowerId, onError, onComplete));
		}

        public bool IsCurrent(long storyId, long packageId)
        {
            // Reads the singleton instance rather than this object, and the local current hides
            // the field. For example, storyId 5 with package 7 is true only if the current story
            // has id 5 and its current package has id 7.
            StoryModel current = Selririx.Framework.ApplicationMonoBehaviour<TutorialStoryManager>.Instance.CurrentStory;
            StoryPackageModel package = (current == null) ? null : current.GetCurrentPackage();
            return (current != null) && (package != null) && (current.StoryId == storyId) && (package.PackageId == packageId);
        }
		
		/// <summary>
		/// Runs a one-off check: takes the first playable normal story regardless of period and, if
		/// an item named by its current package's terms is already owned, ends that package at
		/// once. Otherwise it initialises tutorial 101, clears current and completes; exceptions
		/// are logged and do not stop completion.
		/// </summary>
		public void CheckAlreadyEndStory(Action onComplete)
		{
			try
			{
                current = normalStory.Find(a => a.IsPlayable);
				StoryModel story = current;
				UserStoryModel storyUser = UserDataManager.Instance.GetStory(104);
				// The stored package id is rewritten without callbacks, so this save is not
				// awaited and its errors are not seen.
				if (storyUser.PackageId == 1040006L)
				{
					storyUser.SetStoryPackageId(1040007L, null, null);
				}
				StoryPackageModel package = (story == null) ? null : story.GetCurrentPackage();
				if ( story != null && package != null)
				{
					List<string> terms = package.Terms;
					foreach( string key in terms)
					{
						// Terms have the form prefix:value; a term without ':' gets an empty
						// value, which fails TryParse and is skipped.
						string[] array = key.Split(':');
						string arg = array[0];
						string text = (array.Length >= 2) ? array[1] : string.Empty;
						if ( arg == "get" || arg == "new")
						{
							long itemId;
							if (long.TryParse(text, out itemId) && OwnedItemManager.Instance.HasItem(itemId))
							{
								// The key is rebuilt from the parsed number, so a term such as
								// get:0042 is sent as get:42. Returning here skips Tutorial.Init
								// and the clearing of current, and onComplete then comes only
								// through ReceiveNormalStoryKey.
								ReceiveNormalStoryKey(arg + ":" + itemId, onComplete);
								return;
							}
						}
					}
				}
				Tutorial.Init(101);
			}
			catch (Exception e)
			{
                // Any failure, such as a missing story 104 record, is only logged; execution then
                // continues to clear current and complete.
                UnityEngine.Debug.logger.LogException(e);
            }
			current = null;
			if (onComplete != null)
			{
				onComplete();
			}
		}
	}
}
