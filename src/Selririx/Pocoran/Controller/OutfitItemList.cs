/*
 * Builds rows of outfit item tiles. Create instantiates the list prefab from Resources and then
 * calls Init to fill it. Init prepares each outfit item's data at the managed time, sorts the
 * items, and instantiates lineCount line controllers under this transform. Every line gets the
 * same data dictionaries and its own row index. The item data is released once all lines are
 * filled, so it exists only while Init runs. The lines are kept in creation order for the index
 * and last-active lookups.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Selririx.Pocoran.Manager;
using Selririx.Framework;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Controller
{
    public class OutfitItemList : MonoBehaviour
    {
        public TabBaseItemController itemPrefab;
        public TabItemLineController linePrefab;
        public Vector2 itemSize = new Vector2(200, 320);
        public int itemCount = 4;
        public int lineCount = 10;
        private List<TabItemLineController> lines = new List<TabItemLineController>();

        public static OutfitItemList CreateCommon(string name, UserOutfit outfit, Transform parent, Action<TabBaseItemController> on_click, Func<bool> on_term)
        {
            // The name is appended to the Prefabs/Common/ folder, so a name of X loads the
            // Resources path Prefabs/Common/X.
            return Create("Prefabs/Common/" + name, outfit, parent, on_click, on_term);
        }

        public static OutfitItemList Create(string path, UserOutfit outfit, Transform parent, Action<TabBaseItemController> on_click, Func<bool> on_term)
        {
            OutfitItemList obj = GameObject.Instantiate<OutfitItemList>(Resources.Load<OutfitItemList>(path));
            obj.Init(outfit, parent, on_click, on_term);
            return obj;
        }

        public void Init(UserOutfit outfit, Transform parent, Action<TabBaseItemController> on_click, Func<bool> on_term)
        {

            DateTime date = ApplicationMonoBehaviour<DateTimeManager>.Instance.GetManagedTime();
            for (var i = 0; i < outfit.items.Count; i++)
            {
                // Item data is built before the sort and before the line filling because both read
                // it. It is released again at the end of Init.
                outfit.items[i].CreateItemData(date);
            }
            UserOutfitDataCompare comp = new UserOutfitDataCompare(false);
            outfit.items.Sort(comp); //itemdata使用時

            transform.SetParent(parent, false);


            var layout = itemPrefab.GetComponent<LayoutElement>();
            float min_width_old = layout.minWidth;
            float min_height_old = layout.minHeight;

            // The itemPrefab object's own LayoutElement is resized while the lines are built, so
            // tiles instantiated inside the loop take itemSize. The old minimum sizes are restored
            // after the loop.
            layout.minWidth = itemSize.x;
            layout.minHeight = itemSize.y;

            var data_list = TabOutfitChangeItemController.CreateDictionaries(outfit, outfit.GetEquipedIdentifiedId()); 
            for (int i = 0; i < lineCount; i++)
            {
                var line = CreateLine(transform);
                line.Init(itemPrefab, TabLineItemContainerController.Direction.Horizontal, on_click, on_term);
                // Each line receives the full dictionaries and its row index i, and picks its own
                // part from them.
                line.SetData(data_list, i);

                lines.Add(line);
            }

            layout.minWidth = min_width_old;
            layout.minHeight = min_height_old;


            for (int i = 0; i < outfit.items.Count; i++)
            {
                outfit.items[i].ReleaseItemData();
            }
        }

        private TabItemLineController CreateLine(Transform parent)
        {
            var ins = GameObject.Instantiate<TabItemLineController>(linePrefab);
            ins.transform.SetParent(parent, false);
            return ins;
        }

        public TabItemLineController GetLine(int index)
        {
            // An index at or past the line count returns null. A negative index is not checked and
            // throws from the list.
            if (index < lines.Count) return lines[index];
            return null;
        }

        public TabItemLineController GetLineLast()
        {
            // Scans from the end and returns the last line whose own GameObject is active, or null
            // if no line is active.
            for (int i=lines.Count-1;i>=0;--i) if (lines[i].gameObject.activeSelf) return lines[i];
            return null;
        }

        public int GetLineCount()
        {
            return lines.Count;
        }
    }
}
