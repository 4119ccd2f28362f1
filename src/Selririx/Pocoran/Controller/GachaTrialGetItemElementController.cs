/*
 * Fills one item row of a trial-roll result with the item name, rarity stars, a first-get label
 * and the item icon, taken from a prize result and the server item master.
 */
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
    /// <summary>
    /// お試し結果ポップアップに表示するアイテム要素
    /// </summary>
    public class GachaTrialGetItemElementController : CustomMonoBehaviour
    {
        [SerializeField]
        public Text itemExplanation;

        [SerializeField]
        public List<GameObject> rarityStarList;

        [SerializeField]
        public Text firstGetText;

        [SerializeField]
        public UIImageItem itemImage;

        public void SetInfo(GachaIdentifiedPrizeResult prizeInfo)
        {
            // アイテム説明文取得
            var itemInfo = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel<ItemModel>(prizeInfo.itemId);
            itemExplanation.text = itemInfo.name;

            // レアリティ表示切替
            for (int i = 0; i < this.rarityStarList.Count; i++)
            {
                // Star i is on only when i is below the rarity, so rarity 2 lights stars 0 and 1
                // and turns off the rest.
                rarityStarList[i].SetActive((i < prizeInfo.rarity));
            }

            // 初獲得表示
            firstGetText.gameObject.SetActive(prizeInfo.isNew);

            var itemId = prizeInfo.itemId;

            this.itemImage.LoadFromItemMaster(ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel(itemId));
        }
    }
}
