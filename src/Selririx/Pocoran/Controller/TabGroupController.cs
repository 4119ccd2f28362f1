/*
 * Holds a set of tabs and marks at most the assigned one as current. Assigning Current calls the
 * Select setter on every tab and then raises onTabChange. Show toggles the tabs and blank spacers
 * together and, when showing, moves the parent RectTransform back to the zero anchored position.
 * Init, Dispose and ReleaseImages forward to each tab in list order.
 */
namespace Selririx.Pocoran.Controller
{
    using UnityEngine;
    using System;
    using System.Collections.Generic;
    using Selririx.Framework;

    [Serializable]
    public class TabGroupController : UIMonoBehaviour
    {
        public List<TabBaseCellController> tabs = new List<TabBaseCellController>();
        public List<GameObject> blanks = new List<GameObject>();
        public OnTabChange onTabChange;
        /// <summary>初めの表示(最初に選ぶタブ). 一覧の準備ができたら呼ぶ</summary>
        public Action onFirst;
        /// <summary>一覧を作り直す間, タブの画像も更新するか</summary>
        [NonSerialized]
        public bool UpdateImages;

        private TabBaseCellController current = null;
        private RectTransform parent = null;

        public TabBaseCellController Current
        {
            get
            {
                return this.current;
            }
            set
            {
                this.current = value;

                // Every tab is assigned, not only the old and new ones, so each non-current tab
                // gets OnSelect(false) on every change. Assigning null or a tab that is not in the
                // list leaves all tabs off.
                for (int i = 0, len = this.tabs.Count; i < len; ++i)
                {
                    // 選択状態かどうか.
                    this.tabs[i].Select = (this.tabs[i] == this.current);
                }

                // Raised after the Select updates, so handlers see the new selection state.
                if (onTabChange != null)
                {
                    this.onTabChange(value);
                }
            }
        }

        public bool Show
        {
            get
            {
                // TrueForAll is true for an empty list, so a group with no tabs reads as shown.
                return this.tabs.TrueForAll(a => a.gameObject.activeSelf);
            }
            set
            {
                this.tabs.ForEach(a => a.gameObject.SetActive(value));
                this.blanks.ForEach(a => a.gameObject.SetActive(value));
                if (value)
                {
                    if (this.parent == null)
                    {
                        // Cached on the first show, which requires the transform's parent to carry
                        // a RectTransform.
                        this.parent = this.transform.parent.gameObject.GetComponent<RectTransform>();
                    }

                    this.parent.anchoredPosition = Vector2.zero;
                }
            }
        }

        public void SetTab(string key)
        {
            var tab = this.tabs.Find(a => { return a.key == key; });
            if (tab != null)
            {
                this.Current = tab;
            }
        }
        
        public void RemoveTab(TabBaseCellController tab)
        {
            // Only a tab that was actually in the list is destroyed.
            var deleted = this.tabs.Remove(tab);
            if (deleted)
            {
                GameObject.Destroy(tab.gameObject);
            }
            Debug.Log("___ removed:" + deleted + " key = " + tab.key);
        }

        public void Init(Func<bool> onClickedTerm)
        {
            for (int i = 0, len = this.tabs.Count; i < len; ++i)
            {
                this.tabs[i].Init(this, onClickedTerm);
            }
        }

        public void Dispose()
        {
            for (int i = 0; i < this.tabs.Count; i++)
            {
                this.tabs[i].Dispose();
            }
        }

        public void ReleaseImages()
        {
            for (int i = 0; i < this.tabs.Count; i++)
            {
                this.tabs[i].ReleaseImages();
            }
        }

        public delegate void OnTabChange(TabBaseCellController tab);
    }
}
