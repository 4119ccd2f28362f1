/*
 * Models one story: start terms, a validity window and an ordered package list, with the user's
 * progress kept as a package id in UserDataManager. The story is complete once that id reaches the
 * last package's id, and IsPlayable checks completion, progress and then each start term, any
 * satisfied term being enough. ReceiveFlowerNotification starts a story whose flower term matches,
 * and the package getters pick packages relative to the stored progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selririx.Framework;
using Selririx.Pocoran.Brains;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Selririx.Pocoran.Model {
	[Serializable]
	public class StoryModel : ISerializationCallbackReceiver {
		/// <summary>発生スタートの条件</summary>
		public const string TermLevel = "level:";
		public const string TermScene = "scene:";
		public const string TermFlower = "flower:";
		public const string TermGet = "get:";
		public const string TermUsed = "used:";
		public const string TermPlant = "plant:";
		public const string TermWatering = "watering:";
		public const string TermEvolution = "evolution:";
		public const string TermStory = "story:";
		public const string TermQuest = "quest:";
		public const string TermPut = "put:";

		#region Flowerbed, evolution and new item terms

		public const string TermShowFlowerbed = "show_flowerbed";
		public const string TermHideFlowerbed = "hide_flowerbed";
		public const string TermStartShinka = "start_shinka";
		public const string TermNew = "new:";

		#endregion

		#region Patrol and coordinate album terms

		public const string TermPatrol = "patrol";
		public const string TermCoordinateAlbum = "coordinate_album";
		
		#endregion

		#region Greet term
		public const string TermGreet = "greet";
		
		#endregion

		#region  Tutorial and remove terms
		/// 該当ストーリーを完了させる為に必要なチュートリアル
		public const string TermTutorial = "tutorial:";

		/// 該当ストーリー完了時に特定のストーリIDの完了条件を取消
		public const string TermRemove = "remove:";
		#endregion
		
		/// <summary>
		/// Shared separator for start terms, package end terms and finger scene lists.
		/// </summary>
		public static readonly char[] Sepalator = new [] {'&'};

		[JsonFx.Json.JsonName("startAt")]
		public DateTime? StartAt { get; set; }

		[JsonFx.Json.JsonName("endAt")]
		public DateTime? EndAt { get; set; }

		public long storyId = 0L;

		public const long CreateStoryId = 0L;
		public long StoryId { get { return storyId; } }

		public string start;
		public string Start { get { return start; } }

		public const string CreateStep = "create_step";

		/// クエスト情報からプレイした場合に紐付く情報
		/// （チュートリアルの場合、紐付いた情報をクリアしていないと再生しない）
		public long questId;
		public long QuestId { get { return questId; } }

		public List<StoryPackageModel> packages;
		public List<StoryPackageModel> Packages { get { return packages; } }

		public bool momentary;
		public bool Momentary { get { return momentary; } }

		[SerializeField]	private string startAt;
		[SerializeField]	private string endAt;

		/// <summary>
		/// Bounds are inclusive and a null bound is open; e.g. EndAt 12:00 still accepts a now of
		/// 12:00.
		/// </summary>
		public bool IsPeriod(DateTime now)
		{
			if (StartAt != null && StartAt > now)	return false;
			if (EndAt != null && EndAt < now)		return false;

			return true;
		}

		/// <summary>
		/// Split once on first use and cached; "level:5&amp;scene:Room" gives two terms, and an
		/// empty start gives none.
		/// </summary>
		private List<string> terms;
		private List<string> Terms {
			get {
				if (terms == null) {
					if (string.IsNullOrEmpty(Start)) {
						terms = new List<string>();
					} else {
						terms = Start.Split(Sepalator, StringSplitOptions.RemoveEmptyEntries).ToList();
					}
				}
				return terms;
			}
		}

		/// <summary>
		/// -1 marks the value as not yet computed; the first read caches the id of the last list
		/// entry, and an empty Packages list throws ArgumentOutOfRangeException.
		/// </summary>
		private long lastPackageId = -1;
		public long LastPackageId {
			get
			{
				if (lastPackageId < 0)
				{
					var lastPackage = Packages[Packages.Count - 1];
					lastPackageId = lastPackage.PackageId;
				}
				return lastPackageId;
			}
		}

		public bool IsWelcomeQuest { get { return QuestId > 0L && QuestId < 10L; } }

		public bool IsQuest { get { return QuestId > 0L; } }

		public bool IsComplete {
			// With stored progress 30 and a last package id of 30 the story is complete; 20 is
			// not.
			get { return ApplicationMonoBehaviour<UserDataManager>.Instance.GetStory(StoryId).PackageId >= LastPackageId; }
		}

		/// <summary>
		/// Order matters: complete stories never play, stories without terms always do, and stored
		/// progress above zero resumes. Otherwise the first satisfied term returns true; terms with
		/// no branch below, such as "flower:" or "get:", never satisfy it.
		/// </summary>
		public bool IsPlayable {
			get {

				if (IsComplete) {
					return false;
				}

				// 再生可能な条件が無ければ再生する
				if (Terms.Count == 0) {
					return true;
				}

				// 現在のパッケージがあれば最優先
				if (GetUserData().PackageId > 0) {
					return true;
				}

        foreach (var term in Terms) {
          // Tests use Contains, so each term goes to the first branch whose prefix it contains; a
          // level term passes when IsEnoughLevel accepts its number.
          if (term.Contains(TermLevel))
          {
            long level = long.Parse(term.Replace(TermLevel, string.Empty));
            if (ApplicationMonoBehaviour<UserDataManager>.Instance.IsEnoughLevel(level))
            {
              return true;
            }
          }
          else if (term.Contains(TermScene))
          {
            // For story 14 a scene term returns false at once, ending the loop before later terms
            // are tried.
            if (storyId == 14)
            {
              return false;
            }
            string scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
            string comp = term.Replace(TermScene, string.Empty);
            if (scene == comp)
            {
              return true;
            }
          }
          else if (term.Contains(StoryModel.TermStory))
          {
            long termStoryId = long.Parse(term.Replace(StoryModel.TermStory, string.Empty));
            StoryModel termStory = Framework.ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetStory(termStoryId);
            if (termStory.IsComplete)
            {
              return true;
            }
          }
          else if (term.Contains(StoryModel.TermQuest))
          {
            var clearedQuestNumber = long.Parse(term.Replace(StoryModel.TermQuest, string.Empty));
            // Needs a cleared quest whose quest number equals the term's number.
            if (Models.QuestModel.HasQuest() && Models.QuestModel.Find(a => a.GetQuestNumber() == clearedQuestNumber && a.IsClear) != null)
            {
              return true;
            }
          }

					#region Patrol and coordinate album terms

					else if (term.Contains(StoryModel.TermPatrol))
					{
						// Patrol terms need the "Room" scene plus either the greeting activity
						// status or the user-visit flag.
						var isRoomScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Room";
						var isGreetingStatus = BrowsStatusManager.Instance.GreetingActivityStatus;
						var isUserVisit = TutorialStoryManager.Instance.IsUserVisit;
						if (isRoomScene)
						{
							if (isGreetingStatus || isUserVisit)
							{
								return true;
							}
						}
					}
					else if (term.Contains(StoryModel.TermCoordinateAlbum))
					{
						var isRoomScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Room";
						var isGreetingStatus = BrowsStatusManager.Instance.CoordinateAlbumStatus;
						if (isRoomScene)
						{
							if (isGreetingStatus)
							{
								return true;
							}
						}
					}

					#endregion

					#region

					else if (term.Contains(StoryModel.TermTutorial))
					{
						long tutorialId;
						// If parsing fails tutorialId is left at 0, so the checks below run with
						// 0.
						if (long.TryParse(term.Replace(StoryModel.TermTutorial, string.Empty), out tutorialId) && Models.QuestModel.HasQuest())
						{
							var foundModel = Models.QuestModel.Find(a => a.id == tutorialId);
							if (foundModel != null && foundModel.IsClear)
							{
								return true;
							}
						}

						// Tutorial 103 plays while story 14 has stored package id -1.
						var isTargetStory = Framework.ApplicationMonoBehaviour<UserDataManager>.Instance.GetStory(14L).PackageId == -1;
						if (tutorialId == 103 && isTargetStory)
						{
							return true;
						}

						var isFieldScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "field";
						var isRoomZeroLevel = ApplicationMonoBehaviour<UserDataManager>.Instance.GetCurrentLevel().level <= 3;
						// Tutorial 104 plays in the "field" scene at level 3 or below, when the
						// NewTutorial key exists or story 101 is at -1.
						if (isRoomZeroLevel && tutorialId == 104)
						{
							if (isFieldScene)
							{
								if (PlayerPrefs.HasKey(SaveKeys.NewTutorial)) {
									return true;
								}

								if (Framework.ApplicationMonoBehaviour<UserDataManager>.Instance.GetStory(101).PackageId == -1)
								{
									return true;
								}
							}
						}

            // A term with tutorialId 0 plays in the "field" scene when Tutorial.Is(101, -1, Equal)
            // holds and story 14's package id is not -1.
            if (Tutorial.Is(101L, -1, Tutorial.Operator.Equal
              )) {

							if (isFieldScene && tutorialId == 0)
							{
								if (Framework.ApplicationMonoBehaviour<UserDataManager>.Instance.GetStory(14L).PackageId != -1) {
                  return true;
								}
							}
						}

						var isGachaSeriesScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "GachaSeries";
						// Stories 17, 22 and 23 in their matching scene below TutorialMaxLevel
						// return whether the GachaHistory key is absent, so a present key yields
						// false and skips all remaining terms.
						if (storyId == 17)
						{
							if (isGachaSeriesScene && ApplicationMonoBehaviour<UserDataManager>.Instance.GetCurrentLevel().level < GlobalSettings.TutorialMaxLevel )
							{
								return !PlayerPrefs.HasKey(SaveKeys.GachaHistory);
							}
						}

						var isShopTopScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "ShopTop";
						if (storyId == 22)
						{
							if (isShopTopScene && ApplicationMonoBehaviour<UserDataManager>.Instance.GetCurrentLevel().level < GlobalSettings.TutorialMaxLevel )
							{
								return !PlayerPrefs.HasKey(SaveKeys.GachaHistory);
							}
						}

						var isGachaDetailScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "GachaDetail";
						if (storyId == 23)
						{
							if (isGachaDetailScene && ApplicationMonoBehaviour<UserDataManager>.Instance.GetCurrentLevel().level < GlobalSettings.TutorialMaxLevel )
							{
								return !PlayerPrefs.HasKey(SaveKeys.GachaHistory);
							}
						}
					}

					#endregion
				}

				return false;
			}
		}

		/// <summary>花の通知を受け取ってストーリー開始を行う</summary>
		/// <param name="flowerId">発火花ID</param>
		public void ReceiveFlowerNotification(long flowerId, Action<Exception> onError, Action onComplete) {

			// Does nothing once the story is already playable or complete.
			if (IsPlayable || IsComplete) {
				return;
			}

			// 花条件の通知を受け取ったが、ストーリー再生条件を満たしていない場合は再生条件を満たす
			if (!string.IsNullOrEmpty(Start) && Start.Contains(StoryModel.TermFlower)) {
				foreach (var term in Terms) {

					long compFlowerId = 0L;
					long.TryParse(term.Replace(StoryModel.TermFlower, string.Empty), out compFlowerId);

					if (compFlowerId != 0L && compFlowerId == flowerId) {
						// ストーリー開始するパッケージを設定
						GetUserData().SetStoryPackageId(Packages[0].PackageId, onComplete, onError);
						break;
					}
				}
				// NormalStoryCheck is queued with Story priority whether or not a flower matched,
				// finishing when its callback sets this flag; onComplete reaches only
				// SetStoryPackageId, so without a match it is never called.
				var isOnTutorialStoryCheckComplete = false;
				IdleTaskManager.AddAction(() => TutorialStoryManager.Instance.NormalStoryCheck(() => isOnTutorialStoryCheckComplete = true, onError),
					() => isOnTutorialStoryCheckComplete, IdleTaskManager.Priority.Story);
			}
		}

		/// <summary>現在のパッケージ</summary>
		public StoryPackageModel GetCurrentPackage() {
			// Picks the first package whose id is at least the progress; with ids 10, 20, 30,
			// progress 20 gives 20, -1 gives 10, 35 gives null.
			long current = GetUserData().PackageId;
			return Packages.Find(a => a.PackageId >= current);
		}

		/// <summary>次のパッケージ</summary>
		public StoryPackageModel GetNextPackage() {
			// Strictly greater than the progress: with ids 10, 20, 30, progress 20 gives 30.
			long current = GetUserData().PackageId;
			return Packages.Find(a => a.PackageId > current);
		}

		/// <summary>最後のパッケージ</summary>
		public StoryPackageModel GetLastPackage() {
			return Packages[Packages.Count - 1];
		}

		/// <summary>ストーリのユーザーデータ</summary>
		public UserStoryModel GetUserData() {
			return ApplicationMonoBehaviour<UserDataManager>.Instance.GetStory(StoryId);
		}

		/// <summary>
		/// Converts the nullable times to the string fields Unity serializes; OnAfterDeserialize
		/// parses them back.
		/// </summary>
		public virtual void OnBeforeSerialize() {
			startAt = ValueUtils.DateTimeToString(this.StartAt);
			endAt = ValueUtils.DateTimeToString(this.EndAt);
		}

		public virtual void OnAfterDeserialize() {
			this.StartAt = ValueUtils.ParseDateTimeOpt(startAt);
			this.EndAt = ValueUtils.ParseDateTimeOpt(endAt);
		}
	};
}
