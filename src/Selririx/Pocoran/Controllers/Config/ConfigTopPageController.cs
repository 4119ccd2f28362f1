/*
 * Top page of the settings screen: a scrollable list of ConfigCells whose taps arrive as one
 * stream of cell names, plus a reference to the help page controller. The ScrollRect is handed to
 * UGUIUtil once, on the first LateUpdate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Controllers.Config
{
	/// <summary>
	/// 設定トップページ。
	/// </summary>
	public class ConfigTopPageController : ConfigPageControllerBase
	{
		/// <summary>
		/// セル。
		/// </summary>
		public List<ConfigCell> cells;

		/// <summary>
		/// スクロール。
		/// </summary>
		public ScrollRect scroll;

		/// <summary>
		/// ヘルプページのコントローラー。
		/// </summary>
		public ConfigHelpPageController helpPageController;
        

        /// <summary>
        /// Awakeメソッド
        /// </summary>
        void Awake()
		{
			// 最初のLateUpdateでScrollRectを有効化する
			this.LateUpdateAsObservable ().FirstOrDefault ().Subscribe (_ => UGUIUtil.SetScrollRectEnabled (this.scroll));
		}

		/// <summary>
		/// セルをタップしたときのイベントを返す。
		/// </summary>
		/// <returns>セルをタップしたときのイベント。</returns>
		public System.IObservable<ConfigCell.CellName> OnClickCellAsObservable()
		{
			// Each call builds a new merged stream; a subscriber receives the name of whichever
			// cell's button was clicked.
			return Observable.Merge (this.cells.Select (cell => 
				cell.button.OnClickAsObservable ().Select(_ => cell.name)));
		}
	}

}
