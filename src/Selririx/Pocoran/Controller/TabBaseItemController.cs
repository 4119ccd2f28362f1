/*
 * Abstract base for item cells in the tabbed item lists. Init stores the info dictionary, calls
 * the subclass's OnInit, which is expected to resolve master through SetMaster, and then Refresh
 * draws the image and points the NaviComponent at "disp_<id>". The string constants give the tab
 * filter keys and the column keys that are read from info. UpdatePackState maps a stack count onto
 * the count badge and onto whether the button is enabled. Update keeps the navigation finger out
 * of the cell's own hierarchy.
 */
using System.Collections.Generic;
using Selririx.Pocoran.Utils;
using UnityEngine;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Managers;

namespace Selririx.Pocoran.Controller
{
    [RequireComponent(typeof(NaviComponent))]
    public abstract class TabBaseItemController : Controllers.Common.UICommonButton
    {
        /// <summary>
        /// Tab filter keys. ArrangedFormat takes a category name, so "food" gives "food-arrange".
        /// </summary>
        public const string AllKey = "all";
        public const string NewKey = "new";
        public const string EventKey = "event"; //イベントで獲得したアイテム
        public const string BuildingKey = "building"; //施設
        public const string UpgrandingKey = "upgranding"; //改造可能施設
        public const string AthleticsKey = "athletics"; //運動アイテム
        public const string FoodKey = "food"; //食べ物アイテム
        public const string FlowerKey = "flower"; //花アイテム
        public const string AllNewKey = "all-new";
        public const string ArrangedKey = "all-arrange";//設置済み
        public const string ArrangedFormat = "{0}-arrange";//設置済み
        public const string WearingKey = "all-wearing";//装着済み
        public const string EquipedCatalogColumn = "equiped";//装着可能なアイテム
        public const string RecommendItemColumn = "recommend";
        public const string FlowerBedNewKey = "flowerbed-new";
        public const string FlowerBedFlowerKey = "flowerbed-flower";
        public const string FlowerBedFlowerBedKey = "flowerbed-flowerbed";

        /// <summary>
        /// Keys that are looked up in the info dictionary passed to Init.
        /// </summary>
        public const string IdColumn = "id";
        public const string IdListColumn = "idList";
        public const string ItemIdColumn = "itemId";
        public const string ShopItemColumn = "ShopItem";


        public const string OwnedCommodityColumn = "Commodity";
        public const string ObtainedAtColumn = "ObtainedAt";
        public const string FlowerBedStatusColumn = "isFlowerBed";
        public const string PopupTitleColumn = "PopupTitle";
        public const string OtherEquipedColumn = "OtherEquipedColumn";
        public const string ArrangedColumn = "Arranged";

        public Dictionary<string, object> info;
        public ItemModel master;
        public Controllers.Common.UIImageItem imgItem;

        /// <summary>
        /// Optional. When it is null, UpdatePackState does nothing at all.
        /// </summary>
        protected GameObject packedCountTextParent;

        protected abstract void OnInit();

        NaviComponent navi;
        /// <summary>
        /// Resolved lazily and cached. RequireComponent makes sure the component is present on the
        /// object.
        /// </summary>
        NaviComponent Navi { get { if(navi == null){navi = GetComponent<NaviComponent>();} return navi;}}

        /// <summary>
        /// When the finger gets parented to this cell, it is moved to the cell's grandparent, its
        /// scale is reset, and it is made the last sibling so it draws after the other cells.
        /// </summary>
        void Update()
        {
            if(Navi.finger != null && Navi.finger.transform.parent == transform)
            {
                Debug.Log("SetNaviFinger");
                Navi.finger.transform.SetParent(transform.parent.parent);
                Navi.finger.transform.localScale = Vector3.one;
                Navi.finger.transform.SetAsLastSibling();
            }
        }

        /// <summary>
        /// info must be assigned before OnInit reads it, and Refresh must come after OnInit so
        /// master is set.
        /// </summary>
        public void Init(Dictionary<string, object> info)
        {
            this.info = info;
            OnInit();
            Refresh();
        }

        public virtual void Refresh()
        {
            SetDisp();
            if(Navi != null && master != null)
            {
                // For example, a master with id 500 gives the target "disp_500".
                Navi.SetTargetId("disp_" + master.GetItemId());
            }

            //refreshを呼ばれたのにリフレッシュしないバグを潰す
            var z = transform.localEulerAngles;
            // Nudging the z rotation by 0.01 and back marks the transform as changed, so the cell
            // redraws, while the net rotation stays the same.
            z.z += 0.01f;
            transform.localEulerAngles = z;
            z.z -= 0.01f;
            transform.localEulerAngles = z;
        }

        protected virtual void SetDisp()
        {
            imgItem.LoadDispFromItemMaster(master);
        }

        /// <summary>
        /// If the id is unknown, an error is logged and master stays null, so Refresh then skips
        /// setting the navigation target.
        /// </summary>
        protected void SetMaster(long itemId)
        {
            master = ServerMasterManager.Instance.GetItemModel(itemId);
            if (master != null)
            {
                // Renames the GameObject after the item so the cell can be found in the hierarchy.
                name = master.name;
            }
            else
            {
                Debug.LogError(itemId + " is not exists!!");
                return;
            }
        }

        protected virtual void UpdateItemState()
        {
        }

        /// <summary>
        /// Traces: a count of 3 shows the badge and enables the cell. A count of 1 hides the badge
        /// and enables it. A count of 0 or less hides the badge and disables it. SetPackCount is
        /// then called in every case where the badge parent exists.
        /// </summary>
        protected void UpdatePackState(int packCount)
        {
            if(packedCountTextParent == null)
            {
                return;
            }
            if(packCount > 1)
            {
                packedCountTextParent.SetActive(true);
                EnableItem();
            }
            else
            {
                packedCountTextParent.SetActive(false);
                if(packCount <= 0)
                {
                    DisableItem();
                }
                else
                {
                    EnableItem();
                }
            }
            SetPackCount(packCount);
        }

        //選択可能なアイテムIDを返す
        public virtual long GetSelectableItem()
        {
            // 0 is the default and means there is no selectable item.
            return 0;
        }

        //選択中のアイテムIDを返す
        public virtual long GetSelectingItem()
        {
            return 0;
        }

        protected virtual void SetPackCount(int count)
        {
        }

        protected void EnableItem()
        {
            // Restores the white tint, and turns the button component back on only if it was off.
            ResetItemColor();
            if (!btn.enabled)
            {
                btn.enabled = true;
            }
        }

        protected void DisableItem()
        {
            // Tints the image gray and turns off the button component so it ignores clicks.
            SetItemDisableColor();
            btn.enabled = false;
        }

        public virtual void ResetItemColor()
        {
            imgItem.spriteImage.color = Color.white;
        }

        public virtual void SetItemDisableColor()
        {
            imgItem.spriteImage.color = Color.gray;
        }
    }
}
