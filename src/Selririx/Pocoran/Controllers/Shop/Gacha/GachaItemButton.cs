/*
 * Shows one gacha item as a button with its image, name, owned mark and equipped mark. The static
 * CreateInfo overloads build the dictionary that Init later reads: one for a catalog prize and one
 * for a user's outfit entry. Init resolves the item kind and master model through
 * ServerMasterManager and then calls Refresh, which redraws from the stored fields. Equiped and
 * HasItem work out their state from the equipped list and OwnedItemManager on each read.
 */
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Controllers.Common;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Selririx.Pocoran.Controllers.Shop.Gacha
{
    /// <summary>
    /// ガチャで使用する汎用的なボタン用のクラスです。アイテム画像、アイテム名、装着済みかどうか、所有しているかを表示します
    /// </summary>
    public class GachaItemButton : UIItemButton
    {
        public UIImageItem imgItem;
        public Image imgEquiped;
        public Text txtItem;
        public Image imgOwned;
        public GachaSeriesCatalog info;
        public ItemModel.ItemKind itemKind;
        public ItemModelCategorized avatar;
        public ItemModelTerritory interior;
        public long ownedIdentifiedItemId;
        public long itemId;
        /// <summary>
        /// The same list object as the one stored in the data dictionary, so later changes to it
        /// show up at the next Refresh.
        /// </summary>
        private List<long> equiped = null;
        private Dictionary<string, object> data = null;

        /// <summary>
        /// Catalog entries carry the catalog and use the negated prize id as the owned id; prize
        /// 500 gives -500, which counts as equipped only if the list holds -500.
        /// </summary>
        public static Dictionary<string, object> CreateInfo(GachaSeriesCatalog info, List<long> equiped)
        {
            var data = new Dictionary<string, object>();
            data["catalog"] = info;
            data["equiped"] = equiped;
            data["ownedIdentifiedItemId"] = -info.prizeItemId;
            data["itemId"] = info.prizeItemId;
            return data;
        }

        /// <summary>
        /// Outfit entries have no "catalog" key, so Init leaves info null and HasItem reports true.
        /// </summary>
        public static Dictionary<string, object> CreateInfo(UserOutfitData outfit, List<long> equiped)
        {
            var data = new Dictionary<string, object>();
            data["equiped"] = equiped;
            data["ownedIdentifiedItemId"] = outfit.ownedIdentifiedItemId;
            data["itemId"] = outfit.itemId;
            return data;
        }

        // 要リフレッシュ
        /// <summary>
        /// このボタンが表すアイテムが着用中かどうかを示すbool値です
        /// Refreshメソッド呼び出し時にBehindの表示が変わる点に気をつけてください
        /// </summary>
        public bool Equiped
        {
            get
            {
                // Interior items never show the equipped mark.
                if (IsInterior || equiped == null)
                {
                    return false;
                }
                return equiped.Contains(ownedIdentifiedItemId);
            }
        }

        /// <summary>
        /// このボタンが表すアイテムがアバターかどうかを示すbool値です
        /// </summary>
        public bool IsAvatar
        {
            get
            {
                return itemKind == ItemModel.ItemKind.Avatar;
            }
        }

        /// <summary>
        /// このボタンが表すアイテムを所有しているかどうかを示すbool値です
        /// </summary>
        public bool HasItem
        {
            get
            {
                // No catalog means an outfit-based entry, which is treated as owned.
                if (info == null)
                {
                    return true;
                }
                // Ownership is checked with the prize id, not with ownedIdentifiedItemId.
                return ApplicationMonoBehaviour<OwnedItemManager>.Instance.HasIdentifiedItem(info.prizeItemId);
            }
        }

        /// <summary>
        /// このボタンが表すアイテムが家具かどうかを示すbool値です
        /// </summary>
        public bool IsInterior
        {
            get
            {
                return itemKind == ItemModel.ItemKind.Interior;
            }
        }

        /// <summary>
        /// 初期化時はそれぞれのbool値はこの処理をもとに設定します
        /// その後Refreshメソッドが呼ばれたときはじく数として登録している値をもとに設定をします
        /// ItemButtonBase Containerで呼ばれる
        /// </summary>
        /// <param name="data">登録しているアイテムと着用中のアイテムのリストです</param>
        public override void Init(Dictionary<string, object> data)
        {
            // The keys "equiped", "ownedIdentifiedItemId" and "itemId" are required; "catalog" is
            // optional.
            this.data = data;
            this.equiped = data["equiped"] as List<long>;
            // Parsing through ToString accepts either a boxed long or a numeric string.
            this.ownedIdentifiedItemId = long.Parse(data["ownedIdentifiedItemId"].ToString());
            this.itemId = long.Parse(data["itemId"].ToString());
            this.itemKind = (ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel(this.itemId).GetItemKind());
            // Only the model matching the kind is loaded and the other stays null; Refresh reads
            // only the matching one.
            this.avatar = this.itemKind == ItemModel.ItemKind.Avatar ? ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel<ItemModelCategorized>(this.itemId) : null;
            this.interior = this.itemKind == ItemModel.ItemKind.Interior ? ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel<ItemModelTerritory>(this.itemId) : null;
            this.info = data.ContainsKey("catalog") ? data["catalog"] as GachaSeriesCatalog : null;
            this.Refresh();
        }

        /// <summary>
        /// アイテム名、アイテム画像、所有しているかどうか、装着済みかどうかを設定する
        /// </summary>
        public override void Refresh()
        {
            // 装着リストが不完全なことがあるので完全な場合のみreferする
            if (equiped == null || equiped.Count == 0)
            {
                // Only a null or empty list is replaced, and the replacement comes from the
                // dictionary that Init stored.
                if (this.data != null && this.data["equiped"] != null)
                {
                    this.equiped = this.equiped = this.data["equiped"] as List<long>;
                }
            }
            // For items of other kinds, the image, name and owned mark keep their previous state;
            // only the equipped mark and text colour below are updated.
            if (this.IsAvatar)
            {
                this.imgItem.LoadFromItemMaster(this.avatar);
                this.txtItem.text = this.avatar.name;
                this.imgOwned.enabled = this.HasItem;
            }
            else if (this.IsInterior)
            {
                this.imgItem.LoadFromItemMaster(this.interior);
                this.txtItem.text = this.interior.name;
                this.imgOwned.enabled = this.HasItem;
            }
            this.imgEquiped.enabled = this.Equiped;
            // The name is white for owned items and black otherwise.
            this.txtItem.color = this.HasItem ? Color.white : Color.black;
        }
    }
}
