/*
 * Fills an item evolution popup for itemId from its evolution tree. It shows the two or three
 * stage items and dims or hides stages and arrows relative to the current item. It lists up to
 * four required materials with required and owned counts, and compares the candy cost with the
 * user's candy. Any shortage turns that requirement text red and disables OK; otherwise OK gets a
 * navigation target id. OK sets the tutorial shinka flag and then runs positive; cancel and cover
 * taps run negative.
 */
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Model;
using UnityEngine;
using UnityEngine.UI;

using Selririx.Pocoran.Managers;

namespace Selririx.Pocoran.Controllers
{
    public class ShinkaPopup : BasePopup
    {
        private bool hasLevel3 = false;
        public Text itemNameText = null;
        public UIImageItem itemLv1 = null;
        public UIImageItem itemLv2 = null;
        public UIImageItem itemLv3 = null;
        public Image arrow1 = null;
        public Image arrow2 = null;
        public UIImageItem material1 = null;
        public UIImageItem material2 = null;
        public UIImageItem material3 = null;
        public UIImageItem material4 = null;
        public Text itemName1 = null;
        public Text itemName2 = null;
        public Text itemName3 = null;
        public Text itemName4 = null;
        public Text require1 = null;
        public Text require2 = null;
        public Text require3 = null;
        public Text require4 = null;
        public Text owned1 = null;
        public Text owned2 = null;
        public Text owned3 = null;
        public Text owned4 = null;
        public Text candyRequire = null;
        public Text candyOwned = null;
        public Button btnOK = null;
        public Button btnCancel = null;
        public Material grayScale = null;

        /// @cond
        public void SetInfo(long itemId, ItemEvolutionTree evolutionTree, System.Action positive, System.Action negative)
        {
            // A tree with more than two stages fills the Lv.3 slot. Stages 0 and 1 are read
            // unconditionally, so the tree needs at least two stages.
            if (evolutionTree.itemEvolutionStage.Count > 2)
            {
                hasLevel3 = true;
            }

            // 現在のアイテムの情報セット
            ItemModel item = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel(itemId);
            itemNameText.text = item.name;

            ItemModel lv1 = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel(evolutionTree.itemEvolutionStage[0]);
            itemLv1.LoadFromItemMaster(lv1);
            ItemModel lv2 = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel(evolutionTree.itemEvolutionStage[1]);
            itemLv2.LoadFromItemMaster(lv2);
            ItemModel lv3 = null;
            if (hasLevel3)
            {
                lv3 = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel(evolutionTree.itemEvolutionStage[2]);
                itemLv3.LoadFromItemMaster(lv3);
            }

            // With three stages, an item matching neither stage 0 nor stage 1, such as stage 2
            // itself, leaves every stage icon and arrow unchanged.
            if (hasLevel3)
            {
                if (itemId == evolutionTree.itemEvolutionStage[0]) // Lv.1ならLv.3を暗くする
                {
                    itemLv3.spriteImage.material = grayScale;
                    arrow2.material = grayScale;
                }
                else if (itemId == evolutionTree.itemEvolutionStage[1]) // Lv.2ならLv.1を暗くする
                {
                    itemLv1.spriteImage.material = grayScale;
                    arrow1.material = grayScale;
                }
            }
            else
            {
                if (itemId == evolutionTree.itemEvolutionStage[0]) // Lv.1ならLv.3を非表示にする
                {
                    itemLv3.spriteImage.enabled = false;
                    arrow2.enabled = false;
                }
            }

            // 必要アイテムの情報を取得する
            ItemEvolutionTree.ItemEvolutionRequirement requirement = evolutionTree.itemEvolutionRequirements
                .Find(e => e.itemIdFrom == itemId);

            // The requirement entry is matched on itemIdFrom. List.Find returns null when nothing
            // matches, and the reads of requirement below assume an entry exists. result stays
            // true only while every required material is owned in enough quantity.
            bool result = true;

            // 必要アイテムの数だけセット
            List<RequiredItem> items = requirement.requirement.requiredItems;
            List<OwnedFlowerItem> owned = ApplicationMonoBehaviour<UserDataManager>.Instance.GetFlowerItem();
            // The four slots are grouped into parallel lists so that slot i shows required item i.
            // More than four required items would index past these lists.
            List<UIImageItem> materials = new List<UIImageItem>() { material1, material2, material3, material4 };
            List<Text> names = new List<Text>() { itemName1, itemName2, itemName3, itemName4 };
            List<Text> requires = new List<Text>() { require1, require2, require3, require4 };
            List<Text> owneds = new List<Text>() { owned1, owned2, owned3, owned4 };
            for (int i = 0; i < items.Count; i++)
            {
                UIImageItem material = materials[i];
                // The item model supplies the display name. The icon is loaded separately by item
                // id.
                ItemModel itemRating = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel(items[i].itemId);
                if (material != null)
                {
                    material.LoadDispFromItemMaster(items[i].itemId);
                }
                Text name = names[i];
                if (name != null)
                {
                    name.text = itemRating.name;
                }
                Text require = requires[i];
                if (require != null)
                {
                    require.text = "必要 : " + items[i].quantity;
                }

                // 所持の情報を取得する
                OwnedFlowerItem ownedItem = owned.Find(of => of.itemId == items[i].itemId);
                // An item the user has never owned has no entry and shows as 0.
                if (ownedItem == null)
                {
                    owneds[i].text = "所持 : 0";
                }
                else
                {
                    owneds[i].text = "所持 : " + ownedItem.quantity;
                }

                // もし足りないものがあったら文字を赤くする
                if (ownedItem == null || items[i].quantity > ownedItem.quantity)
                {
                    // Example: requiring 3 with 2 owned, or with no owned entry, turns the
                    // requirement text red and sets result to false.
                    require.color = Color.red;
                    result = false;
                }
            }

            // Disables the name, requirement and owned texts of unused trailing slots, working
            // back from the last slot. With 2 required items the loop runs for i = 1 and 2, hiding
            // zero-based slots 3 and 2. The material icons in those slots are not touched here.
            for (int i = 1; i <= (materials.Count - items.Count); i++)
            {
                int index = materials.Count - i;
                names[index].enabled = false;
                requires[index].enabled = false;
                owneds[index].enabled = false;
            }

            // ぴゅあむーん情報
            bool moon = true;
            // Shows required candy next to owned candy. If required exceeds owned, moon becomes
            // false and the requirement text turns red.
            candyRequire.text = requirement.requirement.candy.ToString();
            UserStatus status = ApplicationMonoBehaviour<UserDataManager>.Instance.GetStatus();
            candyOwned.text = status.candy.ToString();
            // 必要よりも足りないものがあったら文字を赤くする
            if (requirement.requirement.candy > status.candy)
            {
                candyRequire.color = Color.red;
                moon = false;
            }

            // Either a material shortage or a candy shortage grays out OK and makes it
            // non-interactable.
            if (!moon || !result)
            {
                // 足りないものがあったら進化ボタンを押せなくする
                btnOK.image.material = grayScale;
                btnOK.interactable = false;
            }

            // Checked after the shortage step, so the navigation component is added only when OK
            // is still interactable. Its target id is execute_ followed by the item id; an id of
            // 42 gives execute_42.
            if (btnOK.interactable)
            {
                // ボタンが押されたらハイライト
                var component = btnOK.gameObject.AddComponent<NaviComponent>();
                component.SetTargetId("execute_" + itemId);
            }

            // The first action sets the tutorial's shinka-started flag before calling positive,
            // and it sets the flag even when positive is null. The second action is negative,
            // which is also the cover-tap action.
            SetAction(new System.Action[] {
                () => {
                    ApplicationMonoBehaviour<TutorialStoryManager>.Instance.IsStartShinka = true;
                    if (positive != null)
                    {
                        positive();
                    }
                },
                negative
            });
            SetCoverClickedAction(negative);
            Open();
        }
        /// @endcond
    }
}
