/*
 * Shows owned items as a row of category tabs above a line-based item list, and leaves what a
 * selection means to subclasses. Open activates the object and initializes the category tabs once
 * per instance. It then re-initializes the item container with the given data on every call, so
 * each click passes through the optional onSelectAction filter before reaching OnSelected. Finally
 * it picks the starting tab: the one whose key matches initialTab, otherwise the first tab. A sub
 * tab is applied only when that tab is a group cell and initialSubTab is non-empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Selririx.Framework;
using Selririx.Pocoran.Controller;

namespace Selririx.Pocoran.Controller.Gift {
    /// <summary>
    /// 所持アイテムの一覧表（カテゴリタブ・サブカテゴリタブ・アイテム一覧）.
    /// 選んだアイテムの扱いは派生クラスが持つ
    /// </summary>
    public abstract class ItemTableController : UIMonoBehaviour {
        [SerializeField]
        private TabGroupController categoryTabs;
        [SerializeField]
        private TabLineItemContainerController itemContainer;

        public bool IsInitialized { get; private set; }

        public TabLineItemContainerController ItemContainer {
            get { return itemContainer; }
        }

        /// <summary>タブを切り替えて一覧の中身が変わった時</summary>
        public IObservable<TabLineItemContainerController> OnTabChangedAsObservable {
            get { return itemContainer.OnChangeContents; }
        }

        /// <summary>サブカテゴリのタブを持つカテゴリタブを探す</summary>
        protected TabGroupCellController FindSubCategoryTabGroup(string key) {
            // Returns null both when no tab has the key and when the matching tab is not a group
            // cell.
            return categoryTabs.tabs.Find(a => a.key == key) as TabGroupCellController;
        }

        /// <summary>
        /// 一覧を開く. onSelectAction が true を返したアイテムを選択状態にする
        /// </summary>
        protected void Open<T>(Dictionary<string, List<Dictionary<string, object>>> datas, string initialTab, string initialSubTab, Func<T, bool> onSelectAction) where T : TabBaseItemController {
            gameObject.SetActive(true);
            // The category tabs are built only once, while the item container below is rebuilt on
            // every Open so that new data replaces the old.
            if (!IsInitialized) {
                categoryTabs.Init(() => gameObject.activeInHierarchy);
                IsInitialized = true;
            }

            itemContainer.Init<T>(datas, item => {
                // A null filter accepts every click; a filter that returns false leaves the item
                // unselected.
                if (onSelectAction == null || onSelectAction(item)) {
                    OnSelected(item);
                }
            }, () => gameObject.activeInHierarchy);

            // With no tabs there is nothing to select, and reading tabs[0] below would fail.
            if (categoryTabs.tabs.Count == 0) {
                return;
            }
            var tab = categoryTabs.tabs.Find(a => a.key == initialTab) ?? categoryTabs.tabs[0];
            var group = tab as TabGroupCellController;
            if (group != null && !string.IsNullOrEmpty(initialSubTab)) {
                group.ShowAndSetTab(categoryTabs, initialSubTab);
            } else {
                categoryTabs.Current = tab;
            }
        }

        public virtual void Close() {
            gameObject.SetActive(false);
        }

        protected abstract void OnSelected(TabBaseItemController item);

        public abstract void SetSelected(long ownedItemId);

        public abstract void AddSelected(long ownedItemId);

        public abstract void RemoveSelected(long ownedItemId);

        public abstract void ClearSelected();
    }
}
