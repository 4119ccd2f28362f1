/*
 * Shows one item in a cell: either a placeholder text for a negative id, or the item's image plus
 * a kind icon picked from its item kind. The two overloads that take an id or a ShopItem resolve
 * an ItemModel and bundle id and pass them to the shared Init.
 */
using UnityEngine;
using UnityEngine.UI;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Framework;

namespace Selririx.Pocoran.Controller
{
    public class GardenShopPopupItemCellController : UIMonoBehaviour
    {
        public ImageSelector imgTypeIcon;

        public UIImageItem imgItem;

        public GameObject objText;

        public void Init(long itemId)
        {
            // A negative id marks an empty slot: the text object is shown and no image is loaded.
            if (itemId < 0)
            {
                objText.gameObject.SetActive(true);
                return;
            }

            ItemModel itemModel = ServerMasterManager.Instance.GetItemModel(itemId);
            // Uses the item master's display bundle, whereas the ShopItem overload uses the shop
            // item's own bundle id.
            this.Init(itemModel, itemModel.GetDispBundleId());
        }

        public void Init(ShopItem info)
        {
            this.Init(info.GetItemModel(), info.GetBundleId());
        }

        public void Init(ItemModel itemModel, string bundleId)
        {
            if (imgTypeIcon != null)
            {
                // Maps each kind to an icon index from 0 to 7; Flower and Seed share index 5, and
                // any other kind hides the icon.
                switch(itemModel.GetItemKind())
                {
                    case ItemModel.ItemKind.Avatar:
                        imgTypeIcon.Set(0);
                        break;
                    case ItemModel.ItemKind.Interior:
                        imgTypeIcon.Set(1);
                        break;
                    case ItemModel.ItemKind.Garden:
                        imgTypeIcon.Set(2);
                        break;
                    case ItemModel.ItemKind.Food:
                        imgTypeIcon.Set(3);
                        break;
                    case ItemModel.ItemKind.Gardening:
                        imgTypeIcon.Set(4);
                        break;
                    case ItemModel.ItemKind.Flower:
                    case ItemModel.ItemKind.Seed:
                        imgTypeIcon.Set(5);
                        break;
                    case ItemModel.ItemKind.Athletics:
                        imgTypeIcon.Set(6);
                        break;
                    case ItemModel.ItemKind.Ticket:
                        imgTypeIcon.Set(7);
                        break;
                    default:
                        imgTypeIcon.enabled = false;
                        break;
                }
            }
            else
            {
                // Cells without an icon selector hide the text object.
                objText.SetActive(false);
            }

            imgItem.LoadFromAssetBundle(bundleId);
        }
    }
}
