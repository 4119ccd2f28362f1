/*
 * Shows one indicator image per data item of a WrapedScroll and marks the selected one. Start
 * hooks Refresh to the scroll's onCenterChange and draws the current index once. GetItem clones
 * items[0] whenever more indicators are needed than exist.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Selririx.Framework;

namespace  Selririx.Pocoran.Controllers.Common
    {
        public class WrapedScrollPager : UIMonoBehaviour
        {
            public Sprite normalSprite; 
            public Sprite selectedSprite; 
            public WrapedScroll scroll;
            public List<Image> items;

            void Start()
            {
                if(this.scroll != null)
                {
                    // += keeps any handlers already on the delegate.
                    this.scroll.onCenterChange += Refresh;
                    this.Refresh(this.scroll.GetIndex());
                }
            }

            public void Refresh(int selected)
            {
                // Walks the larger of maxCount and the image count; maxCount 3 with 5 images shows
                // three and hides two, while maxCount 7 with 5 images clones two more.
                var count = Mathf.Max(scroll.maxCount, this.items.Count);
                for(var i = 0; i < count; i++)
                {
                    var item = GetItem(i);
                    item.name = i.ToString();
                    if (count!=0 && i < scroll.maxCount)
                    {
                        item.gameObject.SetActive(true);
                        item.sprite = i != selected ? this.normalSprite : this.selectedSprite;
                    }
                    else
                    {
                        item.gameObject.SetActive(false);
                    }
                }
            }

            public Image GetItem(int index)
            {
                if (index < this.items.Count)
                {
                    return this.items[index];
                }
                // Needs at least one image in items to copy; clones stay in the list and are
                // reused by later calls.
                var item = Instantiate(this.items[0]);
                item.transform.SetParent(this.transform);
                item.transform.localScale = Vector2.one;
                this.items.Add(item);
                return item;
            }

        }
}
