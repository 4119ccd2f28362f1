/*
 * Fills a tag popup cell, which is a common button, from a tag info model. It keeps the model,
 * shows its display name when a name text is assigned, and loads the tag image from the model's
 * bundle id.
 */
using UnityEngine;
using UnityEngine.UI;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Controller
{
    /// <summary>
    /// アイテムのタグポップアップセルコントローラ
    /// </summary>
    public class ItemTagPopupCellController : UICommonButton
    {
        [HideInInspector]
        public TagInfoModel info;

        /// <summary>
        /// タグ画像のコントローラ
        /// </summary>
        public UIImageItem imgTag;
        /// <summary>
        /// タグ名の表示用を示す
        /// </summary>
        public Text txtName;

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="info">タグ情報モデル</param>
        public void Init(TagInfoModel info)
        {
            this.info = info;
            // The name text is optional, but imgTag is used unchecked, so it must be assigned
            // before Init runs.
            if (txtName != null)
            {
                txtName.text = info.ShowName;
            }
            imgTag.LoadFromAssetBundle(info.BundleId);
        }
    }
}
