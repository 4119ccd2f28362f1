/*
 * Builds a horizontal pager. For each data entry, Init creates one scroll button under scrollArea
 * and one pager button under pager, then widens content to fit them all.
 */
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;

using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controllers.ItemTop {
    public class UIPagerScrollController : MonoBehaviour {
        public RectTransform scrollArea;
        public RectTransform content;
        public RectTransform pager;

        public UIScrollButton contentPrefab;
        public UIPagerButton pagerPrefab;

        public Sprite imgNormalPager;
        public Sprite imgSelectPager;


        private List<UIScrollButton> btnList = new List<UIScrollButton>();
        private List<UIPagerButton> pagerList = new List<UIPagerButton>();



        public void Init(List<UIScrollButton.Data> datas,Func<bool> onClickTerm,UIPagerButton.Data pagerData) {

            var width = 0f;
            foreach(var data in datas) {

                //ボタン登録
                var scrollButton = Instantiate(contentPrefab);
                scrollButton.transform.SetParent(scrollArea.transform);
                scrollButton.transform.localScale = Vector2.one;
                scrollButton.setData(data);
                // Each button's click loads the GardenShop scene asynchronously, and only when
                // onClickTerm is null or returns true.
                scrollButton.SetAction(button => {
                    Application.LoadLevelAsync("GardenShop");
                },() => onClickTerm == null || onClickTerm());

                btnList.Add(scrollButton);

                // Each page adds one scrollArea width: three entries with a 1080-wide area make
                // content 3240 wide.
                width += scrollArea.sizeDelta.x;

                //ページャー生成
                var pagerButton = Instantiate(pagerPrefab);
                pagerButton.transform.SetParent(pager.transform);
                pagerButton.transform.localScale = Vector2.one;
                // Every pager button receives the same pagerData object.
                pagerButton.setData(pagerData);
                pagerList.Add(pagerButton);
            }

            content.sizeDelta = new Vector2(width, content.sizeDelta.y);
        }
    }
}
