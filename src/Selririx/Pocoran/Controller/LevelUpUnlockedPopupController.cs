/*
 * Lists unlocked items as instantiated cells sorted by their order value, and routes every close
 * path to one callback.
 */
using System;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Model;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
	public class LevelUpUnlockedPopupController : BasePopup
	{
		public RectTransform container;

		public LevelUpUnlockedItemCell cellPrefab;

		public ArrowObjectController arrows;

		public ScrollRect scroll;

		public void Init(UnlockedItem unlocked, Action onClosedAction)
		{
			// Sorts the caller's list in place, ascending by order.
			unlocked.list.Sort((x, y) => x.order - y.order);

			foreach (var unlockedItem in unlocked.list)
			{
				var cell = Instantiate(cellPrefab, container, false);
				cell.Init(unlockedItem.model);
			}

			SetAction(onClosedAction, onClosedAction, onClosedAction);
			SetCoverClickedAction(onClosedAction);

			Open();
		}

		/// <summary>
		/// Scroll position 1 is the top and 0 the bottom, so each arrow shows while there is more
		/// content in its direction.
		/// </summary>
		private bool IsArrowUpVisible()
		{
			return scroll.verticalNormalizedPosition < 1f;
		}

		private bool IsArrowDownVisible()
		{
			return scroll.verticalNormalizedPosition >  0f;
		}
	}
}
