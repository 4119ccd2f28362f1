/*
 * Fills a popup with one cell per tag entry of an ItemTagModel, laid out in rows of `column`
 * cells, and records the entry the user picks. Rows are cloned from rows[0], which must already
 * exist, and cell i goes into row i / column, so column must be positive. The same onClosedAction
 * is used for cell picks, the popup's own action and the cover click before Open.
 */
namespace Selririx.Pocoran.Controller
{
    using UnityEngine;
    using System;
    using System.Collections.Generic;
    using Selririx.Pocoran.Model;
    using Selririx.Pocoran.Controllers.Common;
    using Selririx.Pocoran.Util;

    public class ItemTagPopupController : BasePopup
    {
        [HideInInspector]
        public ItemTagModel info = null;
        [HideInInspector]
        public TagInfoModel selected = null;

        public ItemTagPopupCellController cellPrefab = null;
        public RectTransform container = null;
        public List<GameObject> rows = null;
        public int column;

        /// <summary>
        /// 初期化します.
        /// </summary>
        /// <param name="info"> タグアイテム情報 </param>
        public void Init(ItemTagModel info, Action onClosedAction)
        {
            this.info = info;
            // Cleared so that a popup closed without a pick reports null.
            this.selected = null;

            if (info != null)
            {
                var infoCount = info.TagInfos.Count;

                // 列数から追加する行数を計算
                var rowCount = infoCount / this.column;
                // The template row already counts as one, so an exact multiple needs one fewer
                // clone. For example, 7 tags with 3 columns gives 2 clones and 3 rows, 6 tags
                // gives 1 clone and 2 rows, and 0 tags gives -1, so nothing is cloned.
                if (infoCount % this.column == 0)
                {
                    --rowCount;
                }

                for (var i = 0; i < rowCount; i++)
                {
                    var row = GameObject.Instantiate<GameObject>(this.rows[0]);

                    row.transform.SetParent(this.container);
                    row.transform.localScale = Vector3.one;

                    this.rows.Add(row);
                }

                // cell 作成.
                for (int i = 0; i < infoCount; ++i)
                {
                    var cell = GameObject.Instantiate(this.cellPrefab);

                    var rowIndex = i / this.column;
                    var row = this.rows[rowIndex];
                    
                    cell.transform.SetParent(row.transform);
                    cell.transform.localScale = Vector2.one;

                    cell.Init(info: info.TagInfos[i]);
                    // The second delegate returns true only while the popup's onClickedAction is
                    // null. The click handler stores the cell's entry in selected and then calls
                    // onClosedAction, both inside the delegate given to InsertAction.
                    cell.SetAction(btn => 
                    {
                        this.InsertAction(() =>
                        {    
                            this.selected = btn.info;

                            if(onClosedAction != null)
                            {
                                onClosedAction();
                            }
                        });
                    }, () => { return this.onClickedAction == null; });
                }
            }

            this.SetAction(onClosedAction);
            this.SetCoverClickedAction(onClosedAction);
            this.Open();
        }
    }
}
