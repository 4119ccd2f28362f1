using System;
using Selririx.Framework;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Utils;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
    /// <summary>
    /// タスクアイテム基底クラス
    /// </summary>
    public abstract class TaskAnswerItemController : CustomMonoBehaviour
    {
        /// <summary>
        /// 選択時
        /// </summary>
        public abstract IObservable<TaskAnswerItemController> OnSelectAsObservable { get; }

        /// <summary>
        /// 正答か
        /// </summary>
        public abstract IReadOnlyReactiveProperty<bool> IsCorrect { get; }

        /// <summary>
        /// レンダラー
        /// </summary>
        public abstract Renderer MainRenderer { get; }

        /// <summary>
        /// 破棄済みかどうか
        /// </summary>
        public abstract bool IsDestroyed { get; }

        /// <summary>
        /// Marks this item as a correct or an incorrect answer, as opposed to IsCorrect, which only
        /// reads it.
        /// </summary>
        public abstract void SetCorrect(bool isCorrect);

        /// <summary>
        /// 初期化
        /// </summary>
        public abstract void Initialize(QuestionTaskData.Placement placement);

        /// <summary>
        /// 正解時処理
        /// </summary>
        public abstract void OnSuccess();

        /// <summary>
        /// 終了時処理
        /// </summary>
        public abstract void OnFinished();
    }
}
