/*
 * Header of the invite page. SetAction gives the back button, and the help button when present,
 * their handlers and one shared press condition.
 */
namespace Selririx.Pocoran.Controllers.Friend
{
    using Selririx.Framework;
    using Selririx.Pocoran.Controllers.Common;
    using System;

    /// <summary>
    /// 友だち招待ページの見出し. 戻るボタンとヘルプボタンを持つ
    /// </summary>
    public class InvitationHeaderController : UIMonoBehaviour
    {
        public UICommonButton backButton;
        public UICommonButton helpButton;

        /// <param name="onBack">戻る</param>
        /// <param name="onHelp">ヘルプ (null ならボタンを隠す)</param>
        /// <param name="term">押せる条件</param>
        public void SetAction(Action onBack, Action onHelp, Func<bool> term)
        {
            backButton.SetAction(b => onBack.Call(), term);
            if (helpButton != null)
            {
                // A null onHelp hides the help button, but it still receives the handler and the
                // condition.
                helpButton.gameObject.SetActive(onHelp != null);
                helpButton.SetAction(b => onHelp.Call(), term);
            }
        }
    }
}
