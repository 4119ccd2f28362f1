/*
 * Keeps a pool of rows in items, binds them to models by index, creates missing rows and destroys
 * extra rows from the end. Each row's events are subscribed once when the row is created. They are
 * re-sent through the public Subjects with the row's current model and a derived value, such as
 * the toggled lock or the like count plus one. The model itself is not changed here, so listeners
 * must apply the change and then call UpdateItemView or RemoveView. A TextureCache added on the
 * first BindModel keeps at most MAX_TEX_CACHE avatar images.
 */
using System;
using System.Collections.Generic;
using Selririx.Pocoran.Controller.Coordinate;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Model.Coordinate;
using Selririx.Pocoran.Utils;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
    /// <summary>
    /// コーデアルバムの一覧. コーデ毎に行を並べ、行の操作 (削除・保護・タイトル・いいね・コンテスト) を知らせる
    /// </summary>
    public class CoordinateListController : MonoBehaviour
    {
        // キャッシュできるアバター画像の最大数
        private const int MAX_TEX_CACHE = 10;

        [SerializeField]
        private ScrollRect scroll;

        [SerializeField]
        private CoordinateListItemContestEntry itemPrefab;

        /// <summary>コンテスト開催中でエントリーしていない時に先頭に出す案内</summary>
        [SerializeField]
        private CoordinateListItemNoContestEntry noContestEntry;

        /// <summary>
        /// Row pool in display order; after BindModel, items[i] shows models[i].
        /// </summary>
        private readonly List<CoordinateListItemContestEntry> items = new List<CoordinateListItemContestEntry>();
        /// <summary>
        /// Added on the first BindModel. ClearAllView empties it but keeps the component.
        /// </summary>
        private TextureCache texCache;

        /// <summary>
        /// Sends the model whose delete was clicked; the row stays until RemoveView is called.
        /// </summary>
        public readonly Subject<CoordinateModel> OnListItemRemoving = new Subject<CoordinateModel>();
        /// <summary>コーデと変更後の保護状態</summary>
        public readonly Subject<Tuple<CoordinateModel, bool>> OnListItemLockChanging = new Subject<Tuple<CoordinateModel, bool>>();
        /// <summary>コーデと変更後のタイトル</summary>
        public readonly Subject<Tuple<CoordinateModel, string>> OnListItemTitleChanging = new Subject<Tuple<CoordinateModel, string>>();
        /// <summary>コーデといいね後のいいね数</summary>
        public readonly Subject<Tuple<CoordinateModel, long>> OnListItemLiked = new Subject<Tuple<CoordinateModel, long>>();
        /// <summary>
        /// Sends the model whose contest entry button was clicked.
        /// </summary>
        public readonly Subject<CoordinateModel> OnContestEntry = new Subject<CoordinateModel>();
        /// <summary>
        /// Sends the model whose drop contest entry button was clicked.
        /// </summary>
        public readonly Subject<CoordinateModel> OnDropContestEntry = new Subject<CoordinateModel>();

        public void BindModel(bool isHostUser, List<CoordinateModel> models, CoordinateContestModel activeContest, bool holdScrollPosition)
        {
            // Created once, so later binds reuse the same cache and its limit.
            if (texCache == null)
            {
                texCache = gameObject.AddComponent<TextureCache>();
                texCache.SetMaxCacheCount(MAX_TEX_CACHE);
            }

            if (noContestEntry != null)
            {
                // Example: if an active contest is running and no model has an active entry, the
                // guide is shown and initialized; if any model has one, the guide is hidden.
                bool hasEntry = models.Exists(m => m.HasActiveContestEntry);
                bool showNoEntry = activeContest != null && activeContest.IsActive && !hasEntry;
                noContestEntry.gameObject.SetActive(showNoEntry);
                if (showNoEntry)
                {
                    noContestEntry.Initialize(isHostUser, activeContest);
                }
            }

            for (int i = 0; i < models.Count; i++)
            {
                // Rows are created only when models outnumber the existing pool.
                bool created = i >= items.Count;
                var item = created ? CreateItem() : items[i];
                // コンテストの表示はエントリーしたコーデだけ
                item.Bind(isHostUser, models[i], models[i].contestEntryModel != null ? activeContest : null);
                // The title handler is attached only to new rows, so a reused row keeps exactly
                // one subscription. AddTo ends it when the row is destroyed.
                if (created && item.AvatarPart != null)
                {
                    item.AvatarPart.OnTitleEdit.Subscribe(t => OnListItemTitleChanging.OnNext(Tuple.Create(t.Item1.Model, t.Item2))).AddTo(item.gameObject);
                }
                item.gameObject.SetActive(true);
                // Whenever noContestEntry is assigned, rows shift by one, even while it is hidden.
                // Example: models[0] goes to sibling index 1, behind the guide at 0.
                item.transform.SetSiblingIndex(i + (noContestEntry != null ? 1 : 0));
                // Loading starts only for rows that report they still need their avatar image.
                if (item.AvatarPart != null && item.AvatarPart.IsNeedLoadAvatarImage)
                {
                    item.AvatarPart.StartLoadAvatarImage(texCache);
                }
            }
            // Trims from the end. Example: with 5 rows and 3 models, the rows at indexes 4 and 3
            // are destroyed.
            while (items.Count > models.Count)
            {
                RemoveItem(items[items.Count - 1]);
            }

            // A value of 1 puts the ScrollRect at its top, so a full rebind scrolls up unless told
            // to keep the position.
            if (!holdScrollPosition)
            {
                scroll.verticalNormalizedPosition = 1.0f;
            }
        }

        public void UpdateItemView(CoordinateModel model)
        {
            // Models are matched by id, so a different instance with the same id still finds its
            // row; unknown models are ignored.
            var item = FindItem(model);
            if (item == null)
            {
                return;
            }
            if (item.AvatarPart != null)
            {
                item.AvatarPart.UpdateView();
            }
            if (item.UIPart != null)
            {
                item.UIPart.UpdateView();
            }
        }

        public void RemoveView(CoordinateModel model)
        {
            var item = FindItem(model);
            if (item != null)
            {
                RemoveItem(item);
            }
        }

        /// <summary>
        /// Destroys every row and empties the cache; the next BindModel creates all rows again.
        /// </summary>
        public void ClearAllView()
        {
            while (items.Count > 0)
            {
                RemoveItem(items[items.Count - 1]);
            }
            if (texCache != null)
            {
                texCache.ClearAll();
            }
        }

        private CoordinateListItemContestEntry FindItem(CoordinateModel model)
        {
            // Rows that have no model yet are skipped.
            return items.Find(i => i.Model != null && i.Model.id == model.id);
        }

        private CoordinateListItemContestEntry CreateItem()
        {
            var item = Instantiate(itemPrefab);
            // Parented under the scroll content without keeping world position, and scale is reset
            // to one.
            item.transform.SetParent(scroll.content, false);
            item.transform.localScale = Vector3.one;

            item.OnDropContestEntryClick.Subscribe(i => OnDropContestEntry.OnNext(i.Model)).AddTo(item.gameObject);
            if (item.UIPart != null)
            {
                item.UIPart.OnDeleteClick.Subscribe(p => OnListItemRemoving.OnNext(p.Model)).AddTo(item.gameObject);
                // Sends the inverse of the current flag. Example: a locked model sends false.
                item.UIPart.OnLockClick.Subscribe(p => OnListItemLockChanging.OnNext(Tuple.Create(p.Model, !p.Model.isLocked))).AddTo(item.gameObject);
                // Sends the count the model would have after the like. Example: 4 sends 5.
                item.UIPart.OnLiked.Subscribe(p => OnListItemLiked.OnNext(Tuple.Create(p.Model, p.Model.likeCount + 1))).AddTo(item.gameObject);
                item.UIPart.OnContestEntryClick.Subscribe(p => OnContestEntry.OnNext(p.Model)).AddTo(item.gameObject);
            }
            items.Add(item);
            return item;
        }

        private void RemoveItem(CoordinateListItemContestEntry item)
        {
            // The row is removed from the pool before it is destroyed, so index-based binding
            // cannot reach it again, and its AddTo subscriptions end with its GameObject.
            items.Remove(item);
            Destroy(item.gameObject);
        }
    }
}
