/*
 * Opens the API endpoint URL joined with the given path in a web view popup; closing it returns
 * the brain's FSM to idle.
 */
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Brains
{
    public partial class ConfigBrain
    {
        /// <summary>
        /// サーバーのページを Web ビューで開く. 閉じたら Idle に戻る
        /// </summary>
        private void ToWebPage(string url)
        {
            PopupManager.Instance.CreateWebView(GlobalSettings.ApiEndPointUrl + url, () => { fsm.GoIdle(); });
        }
    }
}
