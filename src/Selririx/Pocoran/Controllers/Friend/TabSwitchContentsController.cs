/*
 * The base versions of Open and Close only set the tab button's selected state, and the base Open
 * never invokes its callback. Subclasses override these to add their own behaviour.
 */
using Selririx.Framework;
using Selririx.Pocoran.Manager;
using System;
using UniRx;
using UniRx.Triggers;
using UnityEngine.EventSystems;

// タブを切り替えた時に表示するウィンドウのコントローラ
// 親のタブでOpenやCloseを呼び出す
// 表示ウィンドウコントローラでは、Open/Closeでフェードや移動アニメーションを行う
namespace Selririx.Pocoran.Controllers.Friend
{
    public class TabSwitchContentsController : UIMonoBehaviour
    {
        public UITabButtonController tabController;

        public IObservable<TabSwitchContentsController> OnTapTabAsObservable { get; private set; }

        public virtual BrowsStatusManager.Key BrowsKey { get { return BrowsStatusManager.Key.Unknown; } }

        public virtual void Open(Action<bool> callback)
        {
            tabController.IsSelect = true;
        }

        public virtual void Close()
        {
            tabController.IsSelect = false;
        }

        // change pagetypeでの再オープン。何もないときはOpenと同じ
        public virtual void ReOpen(Action<bool> callback)
        {
            Close();
            Open(callback);
        }

        /// <summary>
        /// A subclass that overrides Awake must call base.Awake, or OnTapTabAsObservable stays
        /// null. The stream emits this controller, so a parent that merges several tabs can tell
        /// which tab was tapped.
        /// </summary>
        public virtual void Awake()
        {
            OnTapTabAsObservable = tabController.button.OnPointerClickAsObservable().Select(_ => this);
        }

        public virtual void Refresh()
        {

        }
    }
}
