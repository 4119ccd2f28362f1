/*
 * Holds the setup for a question task session, filled through serialized private fields. From it
 * the class derives how many questions a session asks, how long the session lasts and when it next
 * runs. Counts are clamped in two steps: SelectQuestionCount caps the configured count by the size
 * of the question pool, and ActualQuestionCount caps that again by maxQuestionCount.
 * SectionTotalTime then multiplies the result by the time limit. SelectQuestions and
 * SelectPlacements draw random subsets of question ids and placement indices, and Questions
 * exposes the pool as a dictionary keyed by id, built on first read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Selririx.Pocoran.Model
{
    /// <summary>
    /// 問題タスクの情報
    /// </summary>
    [Serializable]
    public class QuestionTaskData
    {
        /// <summary>
        /// 1問題の制限時間(秒)
        /// </summary>
        [SerializeField]
        private float limitTime;

        /// <summary>
        /// 問題と問題の間隔時間(秒)
        /// </summary>
        [SerializeField]
        private float intervalTime;

        /// <summary>
        /// 1セッションの最大問題数
        /// </summary>
        [SerializeField]
        private int maxQuestionCount;

        /// <summary>
        /// 1セッションの問題数 :quetions.len < selectQuestionCount の場合 questions.lenが適応される
        /// </summary>
        [SerializeField]
        private int selectQuestionCount;

        /// <summary>
        /// 開催スケジュール、　全ての機能を使用しないが、プロパティはセットする
        /// </summary>
        [SerializeField]
        private WeekSchedule schedule;

        /// <summary>
        /// 問題配列
        /// </summary>
        [SerializeField]
        private Question[] questions;

        /// <summary>
        /// ダウンロード予定の回答アイテムの種類
        /// </summary>
	    [SerializeField]
	    private AnswerItem[] answerItems;

        /// <summary>
        /// アイテム配置可能な座標情報
        /// </summary>
	    [SerializeField]
	    private Placement[] placements;

        /// <summary>
        /// 問題配列のディクショナリ化するためのキャッシュ変数
        /// </summary>
        private Dictionary<int, Question> questionDic;

        /// <summary>
        /// Built from questions on first read and then cached, so later changes to the questions
        /// array are not reflected. A duplicate id makes ToDictionary throw.
        /// </summary>
        public Dictionary<int, Question> Questions
        {
            get
            {
                return questionDic ??
                       (questionDic = questions.ToDictionary(x => x.id));
            }
        }

			
        public Placement[] Placements
        {
            get
            {
                return placements;
            }
        }

        /// <summary>
        /// Sectionに使われる問題の数
        /// </summary>
        public int SelectQuestionCount
        {
            get
            {
                // The smaller of the configured count and the pool size; for example, 10
                // configured with 7 questions gives 7.
                return selectQuestionCount <= questions.Length ? selectQuestionCount : questions.Length;
            }
        }

        /// <summary>
        /// 1セッションの最終的な問題の数
        /// </summary>
        public int ActualQuestionCount
        {
            get
            {
                // This is then capped by maxQuestionCount; continuing the example, a maximum of 5
                // gives 5.
                return SelectQuestionCount >= this.maxQuestionCount ? this.maxQuestionCount : SelectQuestionCount; 
            }
        }
        /// <summary>
        /// セッションの総時間
        /// </summary>
        public float SectionTotalTime
        {
            get
            {
                // The interval between questions is not added; with 5 questions and a 30 second
                // limit, this returns 150 seconds.
                return this.ActualQuestionCount * limitTime;
            }
        }

        public float LimitTime
        {
            get
            {
                return limitTime;
            }
        }

        public float IntervalTime
        {
            get
            {
                return intervalTime;
            }
        }

        public AnswerItem[] AnswerItems
        {
            get
            {
                return answerItems;
            }
        }

        public DateTime? FindNextDateTime(DateTime now)
        {
            // The schedule receives the session length from SectionTotalTime as a TimeSpan.
            return schedule.FindDateTimeByNext(now, TimeSpan.FromSeconds(SectionTotalTime));
        }

        public int[] SelectQuestions()
        {
            // Ordering by a fresh Guid for each element shuffles the pool. It takes
            // SelectQuestionCount ids, so maxQuestionCount does not limit this result.
            return questions.OrderBy(_ => Guid.NewGuid()).Take(SelectQuestionCount).Select(x => x.id).ToArray();
        }

        public int[] SelectPlacements()
        {
            // The smaller of the placement count and SelectQuestionCount; for example, 4
            // placements with 7 questions gives 4.
            var takeNumber = placements.Length >= SelectQuestionCount ? SelectQuestionCount : placements.Length;
            // Returns shuffled indices into placements rather than Placement objects, and each
            // index appears at most once.
            return placements.Select((p,i) => i).OrderBy(_ => Guid.NewGuid()).Take(takeNumber).ToArray();
        }

        [Serializable]
        public class Question
        {
            /// <summary>
            /// 問題ID
            /// </summary>
            public int id;

            /// <summary>
            /// 問題文
            /// </summary>
            [Multiline]
            public string text;

            /// <summary>
            /// 回答
            /// </summary>
            public Answer answer;

            /// <summary>
            /// 回答が正解であった場合にユーザーに付与するステータス
            /// </summary>
            public string resolveStatus = "accomplished";

            /// <summary>
            /// Two questions are equal when their ids match; their text and answer are ignored.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null || this.GetType() != obj.GetType())
                {
                    return false;
                }

                var question = (Question)obj;

                return question.id == id;
            }

            /// <summary>
            /// Hashes the id alone, which matches Equals.
            /// </summary>
            public override int GetHashCode()
            {
                return id.GetHashCode();
            }
        }

        [Serializable]
        public class Answer
        {
            /// <summary>
            /// 問題文の回答
            /// </summary>
            public string text;

            /// <summary>
            /// 回答がYESの場合にゲットできるアイテムID(単一想定)
            /// </summary>
            public int answerItemId;
        }

        /// <summary>
        /// タスクで回答できるアイテム情報
        /// </summary>
        [Serializable]
        public class AnswerItem
        {
            /// <summary>
            /// アイテムID
            /// </summary>
            public int id;

            /// <summary>
            /// バンドルをダウンロードしてくる必要のあるアイテムの場合はTrue
            /// </summary>
            public bool isRequiredToDownload;

            /// <summary>
            /// バンドルID
            /// </summary>
            public string bundleId;

            /// <summary>
            /// isRequiredToDownloadがFalseの場合にセットするGameObjectアイテム
            /// </summary>
            public GameObject itemObject;
        }
			
        /// <summary>
        /// アイテムの表示座標
        /// </summary>
        [Serializable]
        public class Placement
        {
            /// <summary>
            /// 座標 回答図形のUIRectTransformサイズを800*800にしているので、800*800でクランプしています
            /// </summary>
            public Vector2 position;

            /// <summary>
            /// ランダムでTrueにセットされる、Trueの場合はアイテムを回転しています
            /// </summary>
            public bool isRotate;
        }
    }
}
