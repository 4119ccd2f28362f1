/*
 * Builds a tab bar hierarchy under this object from a CSV whose rows hold a category, a
 * subcategory and a type. CsvToList parses the rows into CsvData and groups them into one TabData
 * per category, so it must run before Create, which only reads tabDatas. Create deletes all
 * children and rebuilds them: a TabGroup holding one or two scrolling tab rows and one shared item
 * container. A category with subcategories becomes a group tab whose sub-tabs, item or popup, sit
 * in their own second-row strip. Any other category becomes a single item tab. Every strip is
 * padded with blank prefabs to at least six slots, and button sprites are picked by name.
 */
using System;
using System.Linq;
using UnityEngine;
using Selririx.Pocoran.Controller;
using UnityEngine.UI;
using System.Collections.Generic;
using Selririx.Pocoran.Managers;

namespace Selririx.Pocoran.Edit
{
    /// <summary>
    /// Only gives lazy, cached access to the TabCreater on the same object. RequireComponent makes
    /// sure that creater exists.
    /// </summary>
    [RequireComponent(typeof(TabCreater))]
    public class TabCreateExecuter : MonoBehaviour
    {

        TabCreater creater;

        public TabCreater Creater
        {
            get
            {
                if (creater == null)
                {
                    creater = GetComponent<TabCreater>();
                }
                return creater;
            }
        }
    }

    [ExecuteInEditMode]
    public class TabCreater : MonoBehaviour
    {
        public TextAsset csv;
        public GameObject tabPrefab;
        public GameObject blankPrefabMain;
        public GameObject blankPrefabSub;
        public GameObject blankPrefabSubShop;
        public ItemTagPopupController popupPrefab;
        public SoundManager clickSound;

        /// <summary>
        /// datas gets one entry per non-empty CSV line. tabDatas gets one entry per distinct
        /// category.
        /// </summary>
        public List<CsvData> datas = new List<CsvData>();
        public List<TabData> tabDatas = new List<TabData>();
        public ScrollRect tabRowPrefab;
        public bool isVertical;
        public TabItemContainerBase itemContainerVertical;
        public TabItemContainerBase itemContainerHorizontal;

        /// <summary>
        /// In shop mode the sub-row blanks use the shop prefab, and sub-tab sprites prefer their
        /// "shop_on"/"shop_off" variants.
        /// </summary>
        public bool isShop = false;

        public List<Sprite> categorySprite;
        public List<Sprite> subCategorySprite;

        public void CsvToList()
        {
            datas.Clear();
            // Comma, semicolon and tab all split fields. CR and LF split lines with empties
            // dropped, so CRLF files produce no blank rows.
            char[] kugiri = new char[] { ',', ';', '\t' };
            foreach (var str in csv.text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var line = str.Split(kugiri);
                // The CsvData constructor reads three fields, so a line with fewer than three
                // throws.
                var c = new CsvData(line);
                datas.Add(c);
            }

            tabDatas.Clear();
            Dictionary<string, TabData> conf = new Dictionary<string, TabData>();
            foreach (var data in datas)
            {
                // The first row of a category creates its TabData. A row with an empty subcategory
                // only makes sure the category tab exists. For example, "food,," and
                // "food,fruit,i" give one group "food" with a sub-tab "food-fruit".
                if (!conf.ContainsKey(data.category))
                {
                    TabData tabData = new TabData();
                    tabData.key = data.category;
                    conf[data.category] = tabData;
                }
                if (!string.IsNullOrEmpty(data.subcategory))
                {
                    conf[data.category].AddTabData(data);
                }
            }
            tabDatas.AddRange(conf.Values);
        }

        public void Create()
        {
            // Children are removed from the last index down so the remaining indices stay valid.
            // DestroyImmediate is used because Destroy cannot run in edit mode.
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                DestroyImmediate(transform.GetChild(i).gameObject);
            }
            // One tab row when no category has sub-tabs, otherwise two.
            int groupHeight = tabDatas.TrueForAll(a => a.tabs.Count == 0) ? 1 : 2;
            GameObject groupParent = new GameObject("TabGroup");
            groupParent.transform.SetParent(transform);
            groupParent.transform.localScale = Vector2.one;
            groupParent.transform.localPosition = Vector3.zero;
            var groupRow = groupParent.AddComponent<TabGroupController>();
            groupRow.transform.anchorMin = new Vector2(0f, 0f);
            groupRow.transform.anchorMax = new Vector2(1f, 1f);
            groupRow.transform.pivot = new Vector2(0.5f, 1f);
            groupRow.transform.offsetMin = Vector2.zero;
            groupRow.transform.offsetMax = Vector2.zero;

            // The item container stretches over the group, and its top edge is lowered by 125 per
            // tab row, so two rows give -250 and leave room for the tabs.
            TabItemContainerBase itemPrefab = Instantiate(isVertical ? itemContainerVertical : itemContainerHorizontal);
            itemPrefab.transform.SetParent(groupParent.transform);
            itemPrefab.transform.localScale = Vector3.one;
            itemPrefab.transform.localPosition = Vector3.zero;

            itemPrefab.transform.anchorMin = new Vector2(0f, 0f);
            itemPrefab.transform.anchorMax = new Vector2(1f, 1f);
            itemPrefab.transform.pivot = new Vector2(0.5f, 1f);
            itemPrefab.transform.offsetMax = new Vector2(0f, -125 * groupHeight);
            itemPrefab.transform.offsetMin = Vector2.zero;

            List<RectTransform> rowList = new List<RectTransform>();
            for (int i = 0; i < groupHeight; i++)
            {
                var objRow = Instantiate(tabRowPrefab);
                objRow.name = "Level:" + (i + 1);
                objRow.transform.SetParent(groupRow.transform);
                objRow.transform.localScale = Vector3.one;
                objRow.transform.localPosition = Vector3.zero;
                var rtrw = objRow.GetComponent<RectTransform>();
                rtrw.offsetMin = Vector2.zero;
                rtrw.offsetMax = new Vector2(0f, (float)i * -135f);
                rtrw.sizeDelta = new Vector2(0f, 135f);
                // The first row gets its own horizontal layout child. Its ContentSizeFitter sizes
                // the width to the tabs, so the scroll content grows with them. Later rows use the
                // raw content, because each group tab adds its own strip there.
                if (i == 0)
                {
                    var rowObj = new GameObject("row:", typeof(RectTransform));
                    rowObj.transform.SetParent(objRow.content);
                    rowObj.transform.localScale = Vector3.one;
                    rowObj.transform.localPosition = Vector3.zero;
                    var rtr = rowObj.GetComponent<RectTransform>();
                    rtr.anchorMin = Vector2.zero;
                    rtr.anchorMax = new Vector2(0f, 1f);
                    rtr.pivot = new Vector2(0f, 0.5f);
                    rtr.offsetMin = Vector2.zero;
                    rtr.offsetMax = Vector2.zero;
                    var hlg = rowObj.AddComponent<HorizontalLayoutGroup>();
                    hlg.childForceExpandHeight = true;
                    hlg.childForceExpandWidth = false;
                    var csf = rowObj.AddComponent<ContentSizeFitter>();
                    csf.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
                    csf.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
                    rowList.Add(rtr);
                }
                else
                {
                    rowList.Add(objRow.content);
                }
            }

            // At least six slots are made. For example, four categories give four tabs and two
            // blanks, and eight categories give eight tabs and no blanks.
            for (int i = 0, n = Mathf.Max(tabDatas.Count, 6); i < n; i++)
            {
                var parent = rowList[0];
                if (i < tabDatas.Count)
                {
                    var obj = Instantiate(tabPrefab);
                    obj.transform.SetParent(parent);
                    obj.transform.localScale = Vector2.one;
                    var data = tabDatas[i];
                    obj.name = data.key;

                    switch (data.kind)
                    {
                        // This case uses rowList[1]. That row exists because a group kind only
                        // comes from AddTabData, which makes groupHeight 2.
                        case TabData.Kind.TabGroupCellController:
                            {
                                var groupController = obj.AddComponent<TabGroupCellController>();
                                groupController.clickSound = clickSound;
                                groupController.SetKey(data.key);
                                groupController.controller = groupRow;
                                groupRow.tabs.Add(groupController);
                                groupController.btn = groupController.GetComponent<Button>();
                                groupController.imgButton = groupController.btn.image;
                                SetMainSprite(groupController, data);

                                GameObject row2 = new GameObject("row:" + data.key, typeof(RectTransform));
                                row2.transform.SetParent(rowList[1]);
                                row2.transform.localScale = Vector3.one;
                                row2.transform.localPosition = Vector3.zero;
                                var rtr = row2.GetComponent<RectTransform>();
                                rtr.anchorMin = Vector2.zero;
                                rtr.anchorMax = new Vector2(0f, 1f);
                                rtr.pivot = new Vector2(0f, 0.5f);
                                rtr.offsetMin = Vector2.zero;
                                rtr.offsetMax = Vector2.zero;
                                var hlg = row2.AddComponent<HorizontalLayoutGroup>();
                                hlg.childForceExpandHeight = true;
                                hlg.childForceExpandWidth = false;
                                var csf = row2.AddComponent<ContentSizeFitter>();
                                csf.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
                                csf.verticalFit = ContentSizeFitter.FitMode.Unconstrained;

                                // The strip's own TabGroupController owns the sub-tabs, and the
                                // top tab reaches it through groups to switch strips.
                                var ctrlGR = row2.AddComponent<TabGroupController>();
                                groupController.groups = ctrlGR;
                                // Sub-tabs are padded to six slots in the same way, with the shop
                                // blank used when isShop is set.
                                for (int k = 0, l = Mathf.Max(data.tabs.Count, 6); k < l; k++)
                                {
                                    if (k < data.tabs.Count)
                                    {
                                        var gObj = Instantiate(tabPrefab);
                                        gObj.transform.SetParent(ctrlGR.transform);
                                        gObj.transform.localScale = Vector2.one;
                                        var gData = data.tabs[k];
                                        gObj.name = gData.key;
                                        switch (gData.kind)
                                        {
                                            case TabData.Kind.TabItemCellController:
                                                // Item sub-tabs and popup sub-tabs all drive the one
                                                // shared item container. Popup cells also get the
                                                // popup prefab.
                                                var ctr = gObj.AddComponent<TabItemCellController>();
                                                ctrlGR.tabs.Add(ctr);
                                                ctr.controller = ctrlGR;
                                                ctr.SetKey(gData.key);
                                                ctr.itemController = itemPrefab;
                                                ctr.btn = ctr.GetComponent<Button>();
                                                ctr.imgButton = ctr.btn.image;
                                                ctr.clickSound = clickSound;
                                                SetSubSprite(ctr, gData);
                                                break;
                                            case TabData.Kind.TabPopupCellController:
                                                var ctrp = gObj.AddComponent<TabPopupCellController>();
                                                ctrlGR.tabs.Add(ctrp);
                                                ctrp.controller = ctrlGR;
                                                ctrp.popupPrefab = popupPrefab;
                                                ctrp.SetKey(gData.key);
                                                ctrp.itemController = itemPrefab;
                                                ctrp.btn = ctrp.GetComponent<Button>();
                                                ctrp.imgButton = ctrp.btn.image;
                                                ctrp.clickSound = clickSound;
                                                SetSubSprite(ctrp, gData);
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        var blank = Instantiate(isShop ? blankPrefabSubShop : blankPrefabSub);
                                        blank.transform.SetParent(ctrlGR.transform);
                                        blank.transform.localScale = Vector2.one;
                                        blank.name = "Blank";
                                        groupController.groups.blanks.Add(blank);
                                    }
                                }
                            }
                            break;
                        case TabData.Kind.TabItemCellController:
                            {
                                // A category without sub-tabs becomes a single top-row tab bound
                                // straight to the item container.
                                var ctr = obj.AddComponent<TabItemCellController>();
                                groupRow.tabs.Add(ctr);
                                ctr.SetKey(data.key);
                                ctr.controller = groupRow;
                                ctr.itemController = itemPrefab;
                                ctr.btn = ctr.GetComponent<Button>();
                                ctr.imgButton = ctr.btn.image;
                                ctr.clickSound = clickSound;
                                SetMainSprite(ctr, data);
                            }
                            break;
                    }
                }
                else
                {
                    var blank = Instantiate(blankPrefabMain);
                    blank.transform.SetParent(parent);
                    blank.transform.localScale = Vector2.one;
                    blank.name = "Blank";
                    groupRow.blanks.Add(blank);
                }
            }
            // The container shares a parent with the tab rows. Moving it last puts it after them
            // in sibling order, so it draws after them.
            itemPrefab.transform.SetAsLastSibling();
            itemPrefab.name = "ItemContainer";
        }

        void SetMainSprite(TabBaseCellController cell, TabData data)
        {
            // Matches sprites ending in "_<key>_on" or "_<key>_off", so the key "food" matches
            // "tab_food_on". If neither exists, the sprites stay null.
            var sprites = categorySprite.FindAll(a => a.name.EndsWith("_" + data.key + "_on") || a.name.EndsWith("_" + data.key + "_off"));
            cell.spriteOn = sprites.Find(a => a.name.EndsWith("on"));
            cell.spriteOff = sprites.Find(a => a.name.EndsWith("off"));
            cell.imgButton.sprite = cell.spriteOff;
        }

        void SetSubSprite(TabBaseCellController cell, CsvData data)
        {
            var catSprite = data.category;
            var key = data.subcategory;
            // Shared subcategory keys use "common" sprites. So "food/new" looks for
            // "_common_new_", while "food/fruit" looks for "_food_fruit_".
            if (new[] { "new", "arrange", "other" ,"flower","flowerbed","all"}.Contains(key))
            {
                catSprite = "common";
            }
            var target = "_" + catSprite + "_" + key + "_";
            var sprites = subCategorySprite.FindAll(a => a.name.Contains(target));
            // Shop variants are used only when a "shop_on" sprite exists. Otherwise the code falls
            // back to any sprite ending in on or off.
            if (isShop)
            {
                cell.spriteOn = sprites.Find(a => a.name.EndsWith("shop_on"));
                if (cell.spriteOn != null)
                {
                    cell.spriteOff = sprites.Find(a => a.name.EndsWith("shop_off"));
                }
            }
            if (cell.spriteOn == null)
            {
                cell.spriteOn = sprites.Find(a => a.name.EndsWith("on"));
                cell.spriteOff = sprites.Find(a => a.name.EndsWith("off"));
            }
            cell.imgButton.sprite = cell.spriteOff;
        }

    }

    /// <summary>
    /// One CSV row: category, subcategory and a type flag, with any further columns ignored. key
    /// and kind are filled only by TabData.AddTabData.
    /// </summary>
    [Serializable]
    public class CsvData
    {
        public string category;
        public string subcategory;
        public string type;
        public string key;
        public TabData.Kind kind = TabData.Kind.TabItemCellController;
        public CsvData(string[] line)
        {
            category = line[0];
            subcategory = line[1];
            type = line[2];
        }
    }

    /// <summary>
    /// One category. kind stays TabItemCellController until the first sub-tab is added, which turns
    /// it into a group.
    /// </summary>
    [Serializable]
    public class TabData
    {
        public string key;
        public List<CsvData> tabs = new List<CsvData>();
        public Kind kind = Kind.TabItemCellController;
        public enum Kind
        {
            TabGroupCellController,
            TabItemCellController,
            TabPopupCellController
        }

        public void AddTabData(CsvData cData)
        {
            // Type "p" makes a popup cell keyed by the bare subcategory. Any other type makes an
            // item cell keyed "category-subcategory", so "food","fruit" gives "food-fruit", the
            // same shape as ArrangedFormat keys.
            if (cData.type == "p")
            {
                cData.key = cData.subcategory;
                cData.kind = Kind.TabPopupCellController;
            }
            else
            {
                cData.key = string.Format("{0}-{1}", cData.category, cData.subcategory);
                cData.kind = Kind.TabItemCellController;
            }
            kind = Kind.TabGroupCellController;
            tabs.Add(cData);
        }
    }
}
