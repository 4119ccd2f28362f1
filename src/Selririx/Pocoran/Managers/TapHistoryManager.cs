/*
 * Keeps a list of tapped tab and item keys. ResetHistories is a coroutine that clears the list one
 * frame after it starts.
 */
using System.Collections;
using System.Collections.Generic;
using Selririx.Framework;

namespace Selririx.Pocoran.Managers
{
    /// <summary>
    /// アイテム一覧でタップしたタブ・アイテムの履歴. 一覧を作り直す時に捨てる
    /// </summary>
    public class TapHistoryManager : SingletonMonoBehaviour<TapHistoryManager>
    {
        public List<string> histories = new List<string>();

        /// <summary>
        /// 履歴を捨てる. 押している途中のタップが終わるよう1フレーム待つ
        /// </summary>
        public IEnumerator ResetHistories()
        {
            yield return null;
            histories.Clear();
        }
    }
}
