/*
 * Shows one quest reward. Init first hides the candy image, the diamond image and the item slot,
 * then turns on only the one that matches the reward's category; for an item it also loads the
 * picture from the reward's master data.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Timers;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Managers;
using Selririx.Framework;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Controllers.Common;
using DG.Tweening;
using Selririx.Pocoran.Util;


namespace Selririx.Pocoran.Controller
{
	public class QuestPresentUIController : Selririx.Framework.UIMonoBehaviour
	{
		/// <summary> キャンディ画像 </summary>
		public Image imgCandy;
		/// <summary> ダイア画像 </summary>
		public Image imgDiamond;
        /// <summary> 報酬画像 </summary>
        public Selririx.Pocoran.Controllers.Common.UIImageItem imgPresent;

        /// <summary>
        /// 初期化
        /// </summary>
        public void Init( Selririx.Pocoran.Models.QuestModel.Present info )
		{
			// 全てを非表示状態に
			imgCandy.enabled = false;
			imgDiamond.enabled = false;
            // Every view starts hidden, so a reused instance shows only the new reward. A category
            // other than the three checked below leaves all three hidden.
            imgPresent.gameObject.SetActive(false);

			//報酬が「アイテム」か「ダイア」か「キャンディ」
			if( info.Category == Selririx.Pocoran.Models.QuestModel.Present.PresentCategory.Item ) {
				imgPresent.gameObject.SetActive(true);
				// The item slot is activated before loading so the loaded picture lands in a
				// visible object.
				imgPresent.LoadFromItemMaster( info.GetMasterData() );
				
			} else if( info.Category == Selririx.Pocoran.Models.QuestModel.Present.PresentCategory.Candy ) {
				imgCandy.enabled = true;
				
			} else if( info.Category == Selririx.Pocoran.Models.QuestModel.Present.PresentCategory.Diamond ) {
				imgDiamond.enabled = true;
			}
		}

		/// <summary>
		/// OnDestroyイベント関数
		/// </summary>
		private void OnDestroy()
		{
			// Sprite references are dropped when the object is destroyed. The null checks cover
			// fields that were never assigned in the Inspector.
			if( imgCandy != null ) {
				imgCandy.sprite = null;
			}
			if( imgDiamond != null ) {
				imgDiamond.sprite = null;
			}
		}
	}
}
