/*
 * A recycled-cell list over FieldLogan.Logs built on MinimumScroll. It reports ready only when the
 * shared list has entries and takes its item count from that list. Each cell is shown or hidden
 * depending on whether its index falls inside the list.
 */
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Util;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controllers.Quest {

	public class FieldLoganScroll : MinimumScroll<FieldLoganScrollItem> {
		

		public override bool IsReady => base.IsReady && FieldLogan.Logs != null && FieldLogan.Logs.Count != 0;


		private void Start() {

			// The row height comes from the prefab's RectTransform height.
			cellSize = cellPrefab.transform.sizeDelta.y;
		}



		public void RefreshLog() {

			ItemCount = FieldLogan.Logs.Count;
			Refresh ();
			this.WaitOneFrame(() => {

				// A vertical position of 0 is the bottom, so after a frame the view jumps to the
				// newest entries.
				Scroll.verticalNormalizedPosition = 0;
			});
		}


		protected override void OnCreateCell(FieldLoganScrollItem cell) {

		}


		protected override void OnMove(FieldLoganScrollItem cell, int index) {
			
			if (index >= 0 && index < FieldLogan.Logs.Count) {

				cell.gameObject.SetActive(true);
				cell.UpdateItem(index);
				
			}
			else {

				cell.gameObject.SetActive(false);
			}
		}
	}
}
