/*
 * Quest record with progress held as current out of amount, reward entries as nested Present
 * objects, and date strings turned into DateTime by the serialization callbacks. Status and list
 * category are derived from current, amount, kind and routineType rather than stored. Static
 * members keep one shared quest list. SetQuests must run before InitBeginnerQuest, which filters
 * the beginner quests and picks the first uncleared one. Find, FindBeginnerQuest and
 * GetCurrentBeginnerQuest then read that shared state.
 */
namespace Selririx.Pocoran.Models
{
    using System.Collections.Generic;
    using UnityEngine;
    using System;
    using JsonFx.Json;
    using Selririx.Pocoran.Util;
    using Selririx.Framework;
    using Selririx.Pocoran.Model;
    using Selririx.Pocoran.Managers;

    [System.Serializable]
    public class QuestModel : ISerializationCallbackReceiver
    {
        public long id;
        public string kind;
        // 日替わり、週替わり
        public string routineType;
        public string name;
        public string description;
        public List<Hint> hints;

        // 受注可能
        [JsonName("begin")]
        public System.DateTime Begin { get; set; }
        [SerializeField]
        private string begin;
        // 達成までの期間
        [JsonName("end")]
        public System.DateTime End { get; set; }
        [SerializeField]
        private string end;

        public List<Present> presents;

        public long amount;
        public long current;
        public string status;
        public int order;

        public const string NormalCategory = "normal";
        public const string BeginnerCategory = "beginner";
        public const string EventCategory = "event";
        public const string RoutineDaily = "daily";
        public const string RoutineWeekly = "weekly";
        public const string TutorialCategory = "tutorial";
        public const string PunyuCategory = "punyu";

        /// <summary>
        /// Set to true the first time GetCurrentBeginnerQuest finds no current beginner quest; no
        /// code here sets it back to false, and InitBeginnerQuest leaves it unchanged.
        /// </summary>
        private static bool isCompleteBeginnerQuest = false;

        public enum ListCategoryIndex
        {
            None = -1,
            Daily = 0,
            Weekly = 1,
            Event = 2,
            Limit = 3,
        }

        public enum Status
        {
            New,
            Try,
            Clear,
        }

        public string GetName()
        {
            return name;
        }

        public string GetDescription()
        {
            return description;
        }

        public List<Hint> GetHints()
        {
            return hints;
        }

        /// <summary>
        /// Formats End with the current culture using a pattern that puts fixed characters after
        /// the year, month, day and time parts.
        /// </summary>
        public string GetEndString()
        {
            return this.End.ToString("yyyy年MM月dd日 HH:mmまで");
        }

        /// <summary>
        /// Float division, so current 3 of amount 4 gives 0.75. An amount of 0 yields NaN for
        /// current 0 and Infinity for a positive current, with no exception.
        /// </summary>
        public float GetPercent()
        {
            return (float)this.current / (float)this.amount;
        }

        public long GetRest()
        {
            return amount - current;
        }

        public List<Present> GetPresents()
        {
            return this.presents;
        }

        /// <summary>
        /// Setting true moves current to amount. Setting false on a cleared quest steps current
        /// back by one, so 5 of 5 becomes 4 (Try), and 1 of 1 becomes 0 (New); on an uncleared
        /// quest it changes nothing. With amount 0, setting true leaves current at 0, which still
        /// reads as New.
        /// </summary>
        public bool IsClear { 
            get {
                return GetQuestStatus() == Status.Clear;
            }
            set
            {
                // ClearだけはTryになるので
                if (value)
                {
                    current = amount;
                }
                else if (current == amount)
                {
                    current--;
                }
            }
        }

        public bool IsTry { get { return GetQuestStatus() == Status.Try; } }
        /// <summary>
        /// Setting true resets current to 0. Setting false on a new quest moves current to 1, which
        /// reads as Try unless amount is 1, where it reads as Clear; on any other quest it does
        /// nothing.
        /// </summary>
        public bool IsNew { get 
            {
                return GetQuestStatus() == Status.New; 
            }
            set
            {
                if (value)
                {
                    current = 0;
                }
                else if (current == 0)
                {
                    current = 1;
                }
            }
        }

        /// <summary>
        /// True for every kind except normal and punyu, so beginner, tutorial, event and
        /// unrecognised kinds all count as event-page cells.
        /// </summary>
        public bool IsEventPageCell {
            get
            {
                return kind != NormalCategory && kind != PunyuCategory;
            }
        }

        public bool IsBeginnerQuest {
            get
            {
                return kind == BeginnerCategory;
            }
        }

        public bool IsTutorialQuest
        {
            get
            {
                return kind == TutorialCategory;
            }
        }

        /// <summary>
        /// The event-page test comes first, so a beginner quest with routineType daily still
        /// returns 2 (Event). A normal quest returns 0 for daily, 1 for weekly and -1 otherwise.
        /// This method never returns Limit.
        /// </summary>
        public int GetCategoryIndex()
        {
            if (IsEventPageCell)
            {
                return (int)ListCategoryIndex.Event;
            }
            else if (this.routineType == RoutineDaily)
            {
                return (int)ListCategoryIndex.Daily;
            }
            else if (this.routineType == RoutineWeekly)
            {
                return (int)ListCategoryIndex.Weekly;
            }
            else
            {
                return (int)ListCategoryIndex.None;
            }
        }

        /// <summary>
        /// current 0 is tested first, so a quest with amount 0 is always New. Clear needs an exact
        /// match, so a current above amount reads as Try.
        /// </summary>
        public Status GetQuestStatus()
        {
            if (current == 0)
            {
                return Status.New;
            }
            if (current == amount)
            {
                return Status.Clear;
            }
            return Status.Try;
        }

        public DateTime GetBeginDatetime()
        {
            return Begin;
        }

        public string GetPercentText()
        {
            return string.Format("{0}/{1}", current, amount);
        }

        public int GetQuestNumber()
        {
            return order;
        }

        [Serializable]
        public class Hint
        {
            public string icon;
            public string text;
        }

        [Serializable]
        public class Present
        {
            public string kind;
            public long itemId;
            public long quantity;

            public enum PresentCategory
            {
                Diamond,
                Candy,
                Item,
                Other,
            }

            /// <summary>
            /// Item presents take the item master's name, which throws NullReferenceException if
            /// the lookup gives null. Diamond and candy return fixed labels, and Other returns an
            /// empty string.
            /// </summary>
            public string GetName()
            {
                switch (this.Category)
                {
                    case PresentCategory.Item:
                        return this.GetMasterData().name;
                    case PresentCategory.Diamond:
                        return "ダイヤ";
                    case PresentCategory.Candy:
                        return "キャンディ";
                }
                return string.Empty;
            }

            const string Diamond = "diamond";
            const string Candy = "candy";
            const string Item = "item";

            /// <summary>
            /// Compares kind exactly and case-sensitively against diamond, candy and item; null or
            /// any other text gives Other.
            /// </summary>
            public PresentCategory Category
            {
                get {
                    if (kind == Diamond)
                    {
                        return PresentCategory.Diamond;
                    }
                    else if (kind == Candy)
                    {
                        return PresentCategory.Candy;
                    }
                    else if (kind == Item)
                    {
                        return PresentCategory.Item;
                    }
                    else
                    {
                        return PresentCategory.Other;
                    }
                }
            }

            public ItemModel GetMasterData()
            {
                if (Category == PresentCategory.Item)
                {
                    return Framework.ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel(this.itemId);
                }
                return null;
            }

            /// <summary>
            /// Returns an empty string both for non-item presents and when the master lookup
            /// returns null; otherwise it returns the master's kind text.
            /// </summary>
            public string GetItemCategory()
            {
                if (Category != PresentCategory.Item)
                {
                    return string.Empty;
                }
                ItemModel itemModel = Framework.ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel(this.itemId);
                if (itemModel != null)
                {
                    return itemModel.GetKindText();
                }
                return string.Empty;
            }
        }

        public long Id
        {
            get
            {
                return this.id;
            }
        }

        /// <summary>
        /// Adds value, but when the sum passes amount, current becomes the excess over amount:
        /// amount 5, current 4 and value 3 give a sum of 7 and a current of 2. A sum exactly equal
        /// to amount stays at amount, which reads as Clear.
        /// </summary>
        public void IncreaseCurrent(long value = 1L)
        {
            long sum = this.current + value;
            if (sum > this.amount)
            {
                current = sum - amount;
            }
            else
            {
                current += value;
            }
        }

        /// <summary>
        /// Shared by all instances. SetQuests replaces quests, while beginnerQuest and
        /// currentBeginnerQuestModel change only when InitBeginnerQuest runs.
        /// </summary>
        private static List<QuestModel> quests;
        private static List<QuestModel> beginnerQuest;
        private static QuestModel currentBeginnerQuestModel;

        public static bool HasQuest()
        {
            return quests != null;
        }

        public static void SetQuests(List<QuestModel> quests)
        {
            QuestModel.quests = quests;
        }

        /// <summary>
        /// Requires an earlier SetQuests call with a non-null list, because quests is dereferenced
        /// directly. currentBeginnerQuestModel is a snapshot, so clearing that quest later does not
        /// advance it until this method runs again.
        /// </summary>
        public static void InitBeginnerQuest()
        {
            QuestModel.beginnerQuest = quests.FindAll(a => a.IsBeginnerQuest);
            QuestModel.currentBeginnerQuestModel = beginnerQuest.Find(a => a.IsBeginnerQuest && !a.IsClear);
        }

        public static QuestModel Find(Predicate<QuestModel> p)
        {
            if (quests == null)
            {
                return null;
            }

            return quests.Find(p);
        }

        public static QuestModel FindBeginnerQuest(Predicate<QuestModel> p) {

            if (beginnerQuest == null)
            {
                return null;
            }
            return beginnerQuest.Find(p);
        }

        /// <summary>
        /// Returns null when every beginner quest was clear at the last InitBeginnerQuest, when
        /// there is no beginner quest, or when InitBeginnerQuest has not run; the first null result
        /// also sets the completion flag.
        /// </summary>
        public static QuestModel GetCurrentBeginnerQuest()
        {
            if (!isCompleteBeginnerQuest && currentBeginnerQuestModel == null)
            {
                isCompleteBeginnerQuest = true;
            }

            return currentBeginnerQuestModel;
        }

        /// <summary>
        /// GetCurrentBeginnerQuest runs first and sets the flag whenever its result is null, so
        /// this returns true exactly when no current beginner quest is held.
        /// </summary>
        public static bool IsCompleteBeginnerQuest()
        {
            return GetCurrentBeginnerQuest() == null && isCompleteBeginnerQuest;
        }


        /// <summary>
        /// Writes Begin and End into the private string fields that Unity serializes, and
        /// OnAfterDeserialize parses them back with ValueUtils, so those strings are the stored
        /// form of both dates.
        /// </summary>
        public virtual void OnBeforeSerialize()
        {
            this.begin = ValueUtils.DateTimeToString(this.Begin);
            this.end = ValueUtils.DateTimeToString(this.End);
        }

        public virtual void OnAfterDeserialize()
        {
            this.Begin = ValueUtils.ParseDateTime(this.begin);
            this.End = ValueUtils.ParseDateTime(this.end);
        }
    }
}
