/*
 * Single shared record of the gacha list's sort order, scroll position and loaded series images.
 * Create makes it once and Delete drops it. In between, list screens read it back to restore the
 * same view. The scroll position is only reused when the item count matches the count that was
 * recorded.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controllers.Shop.Gacha
{
    /// <summary>
    /// ガチャ一覧の並び順・スクロール位置・読み込んだ画像の記録.
    /// 一覧から詳細へ行って戻った時に同じ表示に戻すため、ショップトップへ戻るまで残す
    /// </summary>
    public class GachaListSortRecord
    {
        /// <summary>
        /// Stays null until Create is called, so check Exist before using it.
        /// </summary>
        public static GachaListSortRecord Instance { get; private set; }

        public static bool Exist
        {
            get { return Instance != null; }
        }

        /// <summary>
        /// Calling it again keeps the existing record and its data.
        /// </summary>
        public static void Create()
        {
            if (Instance == null)
            {
                Instance = new GachaListSortRecord();
            }
        }

        public static void Delete()
        {
            Instance = null;
        }

        public GachaListSort.SortType SortType = GachaListSort.SortType.NEW;

        /// <summary>
        /// Series images keyed by series id, so they are not loaded again when coming back to the
        /// list.
        /// </summary>
        private readonly Dictionary<long, Sprite> sprites = new Dictionary<long, Sprite>();
        private bool recordedScroll;
        private int scrollCount;
        private Vector2 scrollPosition;

        /// <summary>前回の表示の記録があるか</summary>
        public bool IsExist()
        {
            // True if a scroll position was saved or at least one image was stored, even if the
            // sort order alone was changed.
            return recordedScroll || sprites.Count > 0;
        }

        public bool ContainsId(long seriesId)
        {
            return sprites.ContainsKey(seriesId);
        }

        public Sprite GetSprite(long seriesId)
        {
            Sprite sprite;
            return sprites.TryGetValue(seriesId, out sprite) ? sprite : null;
        }

        public void AddSprite(long seriesId, Sprite sprite)
        {
            // The indexer overwrites any sprite already stored for the same id instead of
            // throwing.
            sprites[seriesId] = sprite;
        }

        /// <summary>同じ件数の一覧なら記録したスクロール位置に戻す</summary>
        public void SetupScrollRecord(ScrollRect scroll, int count)
        {
            // For example, a recorded 20 items with the current list also at 20 restores the saved
            // position. If the list now has 21, it keeps its default position.
            if (recordedScroll && scrollCount == count)
            {
                scroll.normalizedPosition = scrollPosition;
            }
        }

        /// <summary>
        /// Call before leaving the list, so the position can be restored on return.
        /// </summary>
        public void RecordScrollInfo(ScrollRect scroll, int count)
        {
            scrollPosition = scroll.normalizedPosition;
            scrollCount = count;
            recordedScroll = true;
        }
    }
}
