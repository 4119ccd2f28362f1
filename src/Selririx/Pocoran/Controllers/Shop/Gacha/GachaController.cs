/*
 * Prepares the gacha draw animation. The won item goes into the result image, and the master list
 * is cut down to the number of bubble images. The won item is then forced into that set, the set
 * is shuffled, and leftover bubbles are hidden before the "Gacha" clip plays.
 */
using System.Collections.Generic;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Model;
using UnityEngine;

namespace Selririx.Pocoran.Controllers.Shop.Gacha
{
    /// <summary>ガチャの演出クラス</summary>
    public class GachaController : Selririx.Framework.CustomMonoBehaviour
    {
        /// <summary>演出に用いるバブルのイメージです</summary>
        public UIImageItem[] bubbles;
        /// <summary>景品のイメージです</summary>
        public UIImageItem result;
        public Animation anim;

        /// <summary>
        /// 演出に用いるものを登録する
        /// MasterListから一つランダムで獲得したアイテムを表示させる
        /// </summary>
        /// <param name="getItem"></param>
        /// <param name="masters"></param>
        public void SetImages(ItemModel getItem, List<ItemModel> masters)
        {
            result.LoadFromItemMaster(getItem);
            // 6個以下なら入れ替えは起こらない
            while (bubbles.Length < masters.Count)
            {
                // Random removals continue until the count equals bubbles.Length; for example, 10
                // masters and 6 bubbles lose 4 entries at random.
                var removeIndex = Random.Range(0, masters.Count);
                masters.RemoveAt(removeIndex);
            }
            // 入れ替え
            if (!masters.Contains(getItem))
            {
                // Overwrites one random entry, so the won item always appears among the bubbles.
                var removeIndex = Random.Range(0, masters.Count);
                masters[removeIndex] = getItem;
            }
            // シャッフル
            for (int i = 0; i < masters.Count; i++)
            {
                // Each pass swaps two random positions, which may be the same one, for
                // masters.Count passes in total.
                var target = Random.Range(0, masters.Count);
                var val = masters[target];
                var another = Random.Range(0, masters.Count);
                masters[target] = masters[another];
                masters[another] = val;
            }
            // 反映
            for (int i = 0; i < bubbles.Length; i++)
            {
                if (i < masters.Count)
                {
                    bubbles[i].LoadFromItemMaster(masters[i]);
                }
                else
                {
                    // When there are fewer masters than bubbles, both the bubble and its parent
                    // are hidden.
                    bubbles[i].gameObject.SetActive(false);
                    bubbles[i].transform.parent.gameObject.SetActive(false);
                }
            }
            // アニメ
            anim.Play("Gacha");
        }
    }
}
