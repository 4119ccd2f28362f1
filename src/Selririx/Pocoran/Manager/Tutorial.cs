/*
 * A static tutorial gate that persists across scenes. Two static flags record whether the player
 * has gone outing before (mirrored to the PlayerPrefs key "already_outing") and whether tutorial
 * mode is on. Init may move a story to a fixed package when the player has already gone out but
 * the story's normal tutorial entry is unfinished. Check marks the first outing and turns tutorial
 * mode on only when the level, an owned item and a joined-field download all agree. Is reports a
 * story's package position only while the mode is on, End clears the mode, and the helpers dim or
 * block UI subtrees and report progress of stories 103 and 104.
 */
using System.Linq;
using Selririx.Framework;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Manager
{
    public class Tutorial
    {
        /// <summary>
        /// Loaded from PlayerPrefs in Init and set to true in Check; being static, the value lasts
        /// for the whole run across scene loads.
        /// </summary>
        private static bool isAlreadyOuting;
        /// <summary>
        /// Set only when Check finds no joined fields; until then Is returns false for every query,
        /// and End resets it.
        /// </summary>
        private static bool isTutorial;

        /// <summary>
        /// チュートリアルのストーリーID
        /// </summary>
        public static class TutorialID
        {
            public const long AvatarEdit = 101;
        }

        public enum Operator
        {
            Equal,
            Greater,
            Less
        }

        /// <summary>
        /// Needs both the user story and the matching normal tutorial story; if either is missing,
        /// only isAlreadyOuting is refreshed.
        /// </summary>
        public static void Init(long storyId)
        {
            isAlreadyOuting = PlayerPrefs.GetInt("already_outing", 0) == 1;
            var story = ApplicationMonoBehaviour<UserDataManager>
                .Instance.GetStory(storyId);

            if (story == null)
            {
                return;
            }

            var normalStory = TutorialStoryManager.Instance.normalStory.Find(s => s.storyId == storyId);

            if (normalStory == null)
            {
                return;
            }

            // Jumps to package 1010010 only when the player has gone out, the normal story is
            // incomplete and IsNewFieldTutorial is false; the success and error callbacks are
            // empty, so the outcome is not observed.
            if (isAlreadyOuting
                && normalStory.IsComplete == false
                && IsNewFieldTutorial() == false)
            {
                story.SetStoryPackageId(1010010, () => { }, e => { });
            }
        }

        /// <summary>
        /// onComplete is called once on each path, either at once or after the field download
        /// returns.
        /// </summary>
        public static void Check(long storyId, System.Action onComplete)
        {
            // Only the first call per PlayerPrefs store does any work. The flag is saved before
            // the checks, so later calls go straight to onComplete even if tutorial mode was never
            // turned on.
            if (isAlreadyOuting == false)
            {
                isAlreadyOuting = true;
                PlayerPrefs.SetInt("already_outing", 1);

                // True for every level below GlobalSettings.TutorialMaxLevel, not only level 1.
                var isLevelOne = ApplicationMonoBehaviour<UserDataManager>.Instance
                    .GetCurrentLevel().level < GlobalSettings.TutorialMaxLevel;
                var hasTicket = ApplicationMonoBehaviour<OwnedItemManager>
                    .Instance.GetCommodityItemCount(300008) > 0;
                var isNormalStory = ApplicationMonoBehaviour<TutorialStoryManager>
                    .Instance.normalStory.Any(s => s.storyId == storyId);

                if (isLevelOne && hasTicket && isNormalStory)
                {
                    FieldJoinedListDao fieldDao = new FieldJoinedListDao();
                    fieldDao.Download((fields) =>
                    {
                        // A null or empty result means no field has been joined, and that is the
                        // only case that turns tutorial mode on.
                        if (fields == null || fields.Length == 0)
                        {
                            isTutorial = true;
                        }
                        onComplete();
                    });
                }
                else
                {
                    onComplete();
                }
            }
            else
            {
                onComplete();
            }
        }

        /// <summary>
        /// storyId is ignored; tutorial mode is cleared as a whole.
        /// </summary>
        public static void End(long storyId)
        {
            isTutorial = false;
        }

        /// <summary>
        /// Greater compares with &gt;= and Less with &lt;=. Example: if the story is at package
        /// 1010006, Is(id, 1010005, Operator.Greater) is true and Is(id, 1010006) is true.
        /// </summary>
        public static bool Is(long storyId, long packageId = -1, Operator o = Operator.Equal)
        {
            if (isTutorial == false)
            {
                return false;
            }

            // With the default packageId of -1, any package other than -1 on story 14 makes the
            // result true whatever storyId is.
            if (packageId == -1 &&
                ApplicationMonoBehaviour<UserDataManager>.Instance.GetStory(14).PackageId != -1)
            {
                return true;
            }

            var story = ApplicationMonoBehaviour<UserDataManager>
                .Instance.GetStory(storyId);

            // A story whose package id is -1 never matches, whatever packageId or operator is
            // passed.
            if (story.PackageId == -1)
            {
                return false;
            }

            var normalStory = TutorialStoryManager.Instance.normalStory.Find(s => s.storyId == storyId);

            if (normalStory == null)
            {
                return false;
            }

            if (o == Operator.Equal)
            {
                return story.PackageId == packageId;
            }
            if (o == Operator.Greater)
            {
                return story.PackageId >= packageId;
            }
            else
            {
                return story.PackageId <= packageId;
            }
        }

        /// <summary>
        /// Visits t and all of its descendants depth-first, giving each Graphic the same settings.
        /// An object without a Graphic is skipped, but its children are still visited.
        /// </summary>
        public static void SetRaycastAndColor(bool enable, Transform t, Color? color = null, bool onlyRaycast = false)
        {
            // Raycast Target設定
            var graphic = t.GetComponent<Graphic>();
            if (graphic != null)
            {
                graphic.raycastTarget = enable;

                if (!onlyRaycast)
                {
                    if (color != null)
                    {
                        graphic.color = color.Value;
                    }
                    else if (enable)
                    {
                        // Enabling with no colour doubles RGB and keeps alpha, which undoes the
                        // halving done on disable. Example: (0.8, 0.6, 0.4) becomes (0.4, 0.3,
                        // 0.2) when disabled and (0.8, 0.6, 0.4) again when enabled. Each extra
                        // enable call doubles it again.
                        graphic.color = new Color(
                            graphic.color.r * 2f,
                            graphic.color.g * 2f,
                            graphic.color.b * 2f,
                            graphic.color.a);
                    }
                    else
                    {
                        // Lerping halfway to black halves RGB but would also move alpha, so the
                        // original alpha is written back.
                        var c = Color.Lerp(graphic.color, Color.black, 0.5f);
                        graphic.color = new Color(c.r, c.g, c.b, graphic.color.a);
                    }
                }
            }

            // 子オブジェクトも再帰して設定
            for (var i = 0; i < t.childCount; i++)
            {
                SetRaycastAndColor(enable, t.GetChild(i), color, onlyRaycast);
            }
        }

        /// <summary>
        /// Only raycastTarget changes; color is passed on but has no effect because onlyRaycast is
        /// true.
        /// </summary>
        public static void SetRaycast(bool enable, Transform t, Color? color = null)
        {
            SetRaycastAndColor(enable, t, color, true);
        }

        /// <summary>
        /// True only at level 2 or below, when story 104 has a package other than -1 that is below
        /// its story model's LastPackageId.
        /// </summary>
        public static bool IsNewFieldTutorial()
        {
            var level = ApplicationMonoBehaviour<UserDataManager>
                .Instance.GetCurrentLevel().level;

            if (level > 2)
            {
                return false;
            }

            var np = GetNewFieldTutorialStoryModel();
            if (np == null)
            {
                return false;
            }

            var userStory = ApplicationMonoBehaviour<UserDataManager>
                .Instance.GetStory(104);

            var pkgId = userStory.PackageId;

            return pkgId != -1 && pkgId < np.LastPackageId;
        }

        /// <summary>
        /// 進行中の通常ストーリー(ストーリーID:パッケージID)の一覧
        /// </summary>
        public static string GetScenarios()
        {
            // Example result for two playable stories: "101:1010006, 104:1040003".
            return string.Join(", ", TutorialStoryManager.Instance.normalStory
                .Where(s => s.IsPlayable)
                .Select(s => s.StoryId + ":" + s.GetUserData().PackageId).ToArray());
        }

        public static StoryModel GetNewFieldTutorialStoryModel()
        {
            return ApplicationMonoBehaviour<UserDataManager>
                .Instance.GetStory(104).GetStory();
        }

        /// <summary>
        /// The same test as IsNewFieldTutorial, but on story 103 and with no level limit.
        /// </summary>
        public static bool IsNewGachaTutorial()
        {
            var storyModel = GetNewGachaTutorialStoryModel();
            if (storyModel == null)
            {
                return false;
            }

            var story = ApplicationMonoBehaviour<UserDataManager>
                .Instance.GetStory(103);
            var pkgId = story.PackageId;
            return pkgId != -1 && pkgId < storyModel.LastPackageId;
        }

        public static StoryModel GetNewGachaTutorialStoryModel()
        {
            return ApplicationMonoBehaviour<UserDataManager>
                .Instance.GetStory(103).GetStory();
        }
    }
}
