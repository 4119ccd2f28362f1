/*
 * Popup that sets up to three text lines, an optional image and a button, then opens itself. The
 * overload taking a SimpleImageConfirmPopupItem stores that type before delegating. Any stored
 * type other than Other loads a sprite from Resources instead of the item-master image.
 */
using Selririx.Pocoran.Controllers.Common;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Selririx.Pocoran.Controller
{
    /// <summary>
    /// あと〇秒で本日は終了です
    /// ターン更新。更新すると、行動回数が戻ります。
    /// </summary>
    public class SimpleImageConfirmPopupController : BasePopup
    {
        [SerializeField]
        Text text1;

        [SerializeField]
        Text text2;

        [SerializeField]
        Text text3;

        [SerializeField]
        UIImageItem imageItem;

        [SerializeField]
        Button button;

        /// <summary>
        /// Indexed by the SimpleImageConfirmPopupItem value cast to int, so its order must match
        /// that enum. For example, index 1 loads "Images/UI/diamond".
        /// </summary>
        public static readonly string[] ItemImageFiles = new string[]
        {
            "candy",
            "diamond",
			"point",
			string.Empty,
        };

        /// <summary>
        /// Persists across calls, so the shorter overload reuses whatever type an earlier call set.
        /// </summary>
        SimpleImageConfirmPopupItem itemType = SimpleImageConfirmPopupItem.Other;

        public void SetInfo(
			string text1 
            , string text2
            , string text3				= null
			, SimpleImageConfirmPopupItem itemType		= SimpleImageConfirmPopupItem.Other
            , Int64 imageItemId			= -1
			, Action positiveAction		= null
			, Action cancelAction		= null
        )
		{
            this.itemType = itemType;
            SetInfo(text1, text2, text3, imageItemId, positiveAction, cancelAction);
        }

        public void SetInfo(
            string text1
            , string text2
            , string text3              = null
            , Int64 imageItemId         = -1
			, Action positiveAction		= null 
			, Action cancelAction		= null
            )
        {
            this.text1.text = string.IsNullOrEmpty(text1) ? null : text1;
            this.text2.text = string.IsNullOrEmpty(text2) ? null : text2;
            this.text3.text = string.IsNullOrEmpty(text3) ? null : text3;

            if (itemType != SimpleImageConfirmPopupItem.Other) {
                imageItem.SetSpriteImage(Resources.Load<Sprite>("Images/UI/" + ItemImageFiles[(int)itemType]));
            } else if (imageItem != null && imageItemId != -1) {
                imageItem.LoadDispFromItemMaster(imageItemId);
            }

            // A cancel action is also registered for cover clicks, and SetAction receives it
            // either way.
            if (cancelAction != null)
            {
                SetCoverClickedAction(cancelAction);
            }
            SetAction(cancelAction, positiveAction);
            Open();
        }
    }
}
