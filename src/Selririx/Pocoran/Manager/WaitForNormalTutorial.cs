/*
 * Holds a coroutine while the tutorial message panel is active; each check finds the manager
 * again, and a missing manager ends the wait at once.
 */
using UnityEngine;

namespace Selririx.Pocoran.Manager
{
    /// <summary>
    /// 通常ストーリーのメッセージ(チュートリアル)を表示している間待つ
    /// </summary>
    public class WaitForNormalTutorial : CustomYieldInstruction
    {
        public override bool keepWaiting
        {
            get
            {
                var manager = Object.FindObjectOfType<TutorialMessageManager>();
                return manager != null && manager.panel.activeSelf;
            }
        }
    }
}
