/*
 * Gives a scroll item a click stream that emits its GameObject's name, so a parent can tell which
 * item was tapped.
 */
using System;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Selririx.Pocoran.Controllers
{
    public class ScrollContentController : Selririx.Framework.UIMonoBehaviour
    {
        /// <summary>
        /// クリック時のObservableを取得する
        /// </summary>
        public System.IObservable<string> ClickObservable { get; private set; }
        
        /// <summary>
        /// ScrollContentの初期化処理
        /// </summary>
        public virtual void Initialize()
        {
            var observableEventTrigger = gameObject.AddComponent<ObservableEventTrigger>();
            // ClickObservable stays null until Initialize runs; each call adds another
            // ObservableEventTrigger and replaces the stream.
            this.ClickObservable = observableEventTrigger.OnPointerClickAsObservable()
                .Select(_ => this.gameObject.name);
        }
    }
}
