/*
 * Holds the outing plaza's scroll list panel. Closing it only deactivates contents, without
 * destroying it.
 */
using Selririx.Framework;
using UnityEngine;

namespace Selririx.Pocoran.Controllers
{
    /// <summary>
    /// お出かけ広場の一覧(スクロールするリスト)の画面. contents が出ている間は開いている
    /// </summary>
    public class UIScrollListController : SingletonMonoBehaviour<UIScrollListController>
    {
        public GameObject contents;

        public void OnTapCloseButton()
        {
            contents.SetActive(false);
        }
    }
}
