/*
 * Drop target that passes the dragged DragObject to the action from SetAction. Drops of objects
 * without a DragObject are ignored.
 */
using System;
using UnityEngine.EventSystems;
using Selririx.Framework;

namespace Selririx.Pocoran.Controllers.Common
{
	/// <summary>
	/// DragObject を落とせる UI の枠. 落とされたら登録した処理を呼ぶ
	/// </summary>
	public class DropArea : UIMonoBehaviour, IDropHandler
	{
		private Action<DragObject> onDrop;

		public void SetAction(Action<DragObject> action)
		{
			onDrop = action;
		}

		public void OnDrop(PointerEventData eventData)
		{
			// Nothing happens when nothing is being dragged or no action is set.
			if (eventData.pointerDrag == null || onDrop == null)
			{
				return;
			}
			var dragObject = eventData.pointerDrag.GetComponent<DragObject>();
			if (dragObject != null)
			{
				onDrop(dragObject);
			}
		}
	}
}
