/*
 * Drives a reusable scroll list of present cells over a list of UserPresent. Init must run first,
 * with a callback for each newly created cell, and IsReady stays false until then. SetInfos and
 * Remove update ItemCount and refresh the list. OnMove then binds each cell to the present at its
 * index.
 */
using System;
using System.Collections.Generic;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using UnityEngine;

namespace Selririx.Pocoran.Controllers
{
	public class PresentPopupCellScrollController : MinimumScroll<PresentPopupCellController>
	{
		[HideInInspector]
		private List<UserPresent> infos;//情報
		private Action<PresentPopupCellController> onCreate;//セル生成時.

		public void Init(Action<PresentPopupCellController> onCreateCell)
		{
			this.onCreate = onCreateCell;
			// The prefab's Height sets the size of every cell.
			cellSize = cellPrefab.Height;//Height プロパティを経由.

		}

		/// <summary>
		/// Sets the infos.
		/// </summary>
		/// <param name="infos">Infos.</param>
		public void SetInfos(List<UserPresent> infos)
		{
			// The caller's list is stored by reference, so Remove and Clear also change that list.
			this.infos = infos;
			ItemCount = infos.Count;
			Refresh();
		}

		public void Remove(UserPresent info)
		{
			this.infos.Remove(info);
			ItemCount = infos.Count;
			Refresh();
		}

		public void Clear()
		{
			this.infos.Clear();
		}

		public override bool IsReady
		{
			get { return base.IsReady && onCreate != null; }
		}

		protected override void OnCreateCell(PresentPopupCellController cell)
		{
			if (onCreate != null)
			{
				onCreate(cell);
			}
		}

		protected override void OnMove(PresentPopupCellController cell, int index)
		{
			// An index outside the list, or a list not yet set, hides the cell instead of binding
			// it.
			if (infos != null && 0 <= index && index < infos.Count)
			{
				cell.gameObject.SetActive(true);
				cell.SetInfo(infos[index]);
				cell.name = "present:" + infos[index].GetName();
			}
			else
			{
				cell.gameObject.SetActive(false);
			}
		}
	}
}
