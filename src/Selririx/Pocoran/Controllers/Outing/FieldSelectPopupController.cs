/*
 * Opens a popup with a wrapped scroll that has one column per region entry, and shows the name of
 * the centred region in a label. Initialize sizes the scroll from regionUIList and registers the
 * centre-change handler. It then routes both the cancel action and a cover click to the given
 * callback, and opens the popup.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Model;
using UniRx;
using DG.Tweening;
using Selririx.Pocoran.Managers;
using Selririx.Framework;
using System;


namespace Selririx.Pocoran.Controllers.Outing
{
	public class FieldSelectPopupController : BasePopup
    {
        public RectTransform container;

		public Text regionName;

		public WrapedScroll scroll;
		public List<OutingRegionUIController> regionUIList;

		public OutingRegionUIController regionPrefab;

		public void Initialize(Action onCancelAction) {

            scroll.maxCount = regionUIList.Count;
            scroll.columnCount = regionUIList.Count;

            // Added with += on every call, so calling Initialize twice runs the handler twice; the
            // index must fall within regionUIList.
            scroll.onCenterChange += (index) => {
                var region = regionUIList[index];
                regionName.text = region.name;
            };

            SetAction(onCancelAction);
            SetCoverClickedAction(onCancelAction);

            Open();
        }

        /// <summary>
        /// Exposed only read-only, through OnSelectAsObservable.
        /// </summary>
        private Subject<Model.Field> onSelectField = new Subject<Model.Field>();
        public IObservable<Model.Field> OnSelectAsObservable {
            get { return onSelectField.AsObservable(); }
        }
	}
}
