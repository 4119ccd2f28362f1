/*
 * Sets up a yes/no popup about one item: the item's image and its master-data name are filled in
 * from the item ID, and the two answer callbacks are then handed to the base popup's Init.
 */
using System;
using Selririx.Framework;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
    public class DefaultItemPopupController : SoundPopupController
    {
        public UIImageItem imgItem;
        public Text txtItemName;
        
        /// <summary>
        /// ポップアップの初期化
        /// </summary>
        /// <param name="itemId">アイテムID</param>
        /// <param name="positive">「はい」ボタンのコールバック</param>
        /// <param name="negative">「いいえ」ボタンのコールバック</param>
        public void Init(long itemId, Action positive, Action negative)
        {
            // Both display parts are optional, so a popup prefab that lacks the image or the name
            // text still initializes and just skips that part.
            if (imgItem != null) {
                imgItem.LoadDispFromItemMaster (itemId);
            }

            if (txtItemName != null) {
                txtItemName.text = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel(itemId).name;
            }
            
            base.Init(positive, negative);
        }
    }
}
