/*
 * Shows a tabbed list of notices grouped by type, reusing a growing pool of row buttons under a
 * scroll view. SetInfo must run first: it buckets the notices into one list per enum value and
 * wires the tab buttons. Pressing a tab calls OnTouchButton, which forwards the press and then
 * sets CurrentType. Setting CurrentType highlights the matching tab and rebuilds the visible rows
 * from that type's bucket. The tab list order is tied to the enum's numeric values.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;

namespace Selririx.Pocoran.Controllers.Information
{
	public class InformationContainer : UIMonoBehaviour
	{
		[SerializeField]
		public ScrollRect scroll;
		[SerializeField]
		public InformationButton btnPrefab;
		[SerializeField]
		public List<UISwitchButton> btns;

		/// <summary>
		/// Pooled row buttons. The pool only grows, and surplus rows are deactivated rather than
		/// destroyed.
		/// </summary>
		private List<InformationButton> buttonList = new List<InformationButton> ();
		private Dictionary<InformationButton.Type, List<InformationButton.Data>> datas =
			new Dictionary<InformationButton.Type, List<InformationButton.Data>> ();
		private InformationButton.Type currentType;
		private Action<UISwitchButton> action;
		private Func<bool> onClickedTerm;

		/// <summary>
		/// Reading datas[value] throws until SetInfo has filled the dictionary. Failure rows are
		/// shown already expanded, and other types are collapsed.
		/// </summary>
		public InformationButton.Type CurrentType {
			get { return currentType; }
			set {
				currentType = value;
				var isFailure = (value == InformationButton.Type.Failure);
				for (var i = 0; i < btns.Count; i++) {
					btns [i].IsSelect = (i == (int)value);
				}

				var datalist = datas [value];
				var count = datalist.Count;
				// The loop runs over whichever is larger, the pool or the list. For example, a
				// pool of 5 with 3 notices shows rows 0 to 2 and hides rows 3 and 4. A pool of 2
				// with 4 notices makes GetButton create two more rows.
				var max = Mathf.Max (buttonList.Count, count);
				for (var i = 0; i < max; i++) {
					var button = GetButton (i);
					if (i < count) {
						button.gameObject.SetActive (true);
						button.SetInfo (datalist [i]);
						// This comes after SetInfo, because SetInfo itself forces the row closed.
						button.Show = isFailure;
					} else {
						button.gameObject.SetActive (false);
					}
				}
			}
		}

		/// <summary>
		/// お知らせを種類毎に分けて持ち、タブを押すとその種類に切り替える
		/// </summary>
		public void SetInfo (List<InformationButton.Data> infos, Action<UISwitchButton> action, Func<bool> onClickedTerm)
		{
			this.action = action;
			this.onClickedTerm = onClickedTerm;
			// Every enum value gets an empty list before any notice is added. This keeps the
			// CurrentType lookup from failing for a type that has no notices.
			datas.Clear ();
			foreach (InformationButton.Type type in Enum.GetValues (typeof(InformationButton.Type))) {
				datas [type] = new List<InformationButton.Data> ();
			}
			foreach (var info in infos) {
				datas [info.type].Add (info);
			}
			foreach (var btn in btns) {
				btn.SetAction<UISwitchButton> (OnTouchButton, onClickedTerm);
			}
		}

		/// <summary>
		/// Returns the pooled row at this index, or creates one when the index equals the pool
		/// size. Callers ask for indices in increasing order, so the pool grows one row at a time.
		/// </summary>
		private InformationButton GetButton (int index)
		{
			if (index < buttonList.Count) {
				return buttonList [index];
			}
			//生成
			var button = Instantiate (btnPrefab) as InformationButton;
			button.transform.SetParent (scroll.content);
			button.transform.localScale = Vector2.one;
			// Clicking a row toggles its own detail. The onClickedTerm value is captured when the
			// row is created, so later SetInfo calls do not change it for existing rows.
			button.SetAction<InformationButton> (((InformationButton btn) => {
				btn.Show = !btn.Show;
			}), onClickedTerm);
			buttonList.Add (button);
			return button;
		}

		private void OnTouchButton (UISwitchButton btn)
		{
			if (action != null) {
				action (btn);
			}
			// The external action runs before the tab switch.
			this.CurrentType = GetTabType (btn);
		}

		public InformationButton.Type GetTabType (UISwitchButton btn)
		{
			// The tab's position in btns becomes the enum value, for example index 2 gives
			// Failure.
			return (InformationButton.Type)System.Enum.ToObject (typeof(InformationButton.Type), btns.IndexOf (btn));
		}
	}
}
