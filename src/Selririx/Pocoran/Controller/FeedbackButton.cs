/*
 * A button that is only kept in beta builds: outside beta it disables its own GameObject in Awake,
 * and once Init has run, a click opens the feedback path under the configured site URL.
 */
using System;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Controllers.Common;
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
    public class FeedbackButton : UICommonButton
    {
        public void Awake()
        {
            if (!GlobalSettings.IsBeta)
            {
                UnityEngine.Debug.Log("FeedbackButton only Beta");
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// クリック時の処理を設定する
        /// </summary>
        public void Init(Func<bool> onClickedTerm)
        {
            this.SetAction(e =>
            {
                Application.OpenURL(GlobalSettings.WebSiteUrl + "/feedback");
            }, onClickedTerm);
        }
    }
}
