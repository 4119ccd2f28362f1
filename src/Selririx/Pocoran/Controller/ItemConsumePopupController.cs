/*
 * Fills a confirmation popup with one thumbnail per required item, each showing the owned and
 * required counts. It then wires the positive, cancel and cover actions and opens the popup. Items
 * missing from the server master are skipped. If any shown item is short, buttons[2] is made
 * interactable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Managers;
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Outing;
using Selririx.Pocoran.Controllers.Common;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
    public class ItemConsumePopupController : BasePopup
    {
        public ItemThumbnail thumbnailPrefab;
        public ScrollRect scroll;
		private static readonly int SCROLL_COUNT = 4;

        public void Initialize(List<RequiredItem> consumeptionItems, Action onPositiveAction, Action onCancelAction)
        {
			// Fewer than four items hides the scrollbar and turns scrolling off: three items don't
			// scroll, four do.
			if(consumeptionItems.Count < SCROLL_COUNT)
			{
				scroll.verticalScrollbar.gameObject.SetActive(false);
				scroll.enabled = false;
			}
            foreach(var item in consumeptionItems)
            {
				var requiredItem = item.GetRequiremntCommodityItem ();
                var model = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel(item.itemId);
           
                if(model == null)
                {
                    continue;
                }

                int ownedCount = ApplicationMonoBehaviour<OwnedItemManager>.Instance.GetCommodityItemCount(model.GetItemId());
                long requiredCount = requiredItem.quantity;
                
                Debug.Log("QUANTITY : " +requiredCount);
                // This only ever sets the button interactable and never turns it back off.
                if (ownedCount < requiredCount) 
                {
					buttons[2].interactable = true;
                }
 
                var thumbnail = Instantiate(thumbnailPrefab);
                // SetParent keeps world scale by default, so localScale is reset to one
                // afterwards.
                thumbnail.transform.SetParent(scroll.content);
                thumbnail.transform.localScale = Vector3.one;
                // The long quantity is cast to int for the thumbnail.
                thumbnail.Initialize(model, ownedCount, (int)requiredCount);
            }
	            
            // onCancelAction fills both remaining action slots and also covers clicks on the
            // cover.
            SetAction(onPositiveAction, onCancelAction, onCancelAction);
            SetCoverClickedAction(onCancelAction);
            Open();
        }


    }
}
