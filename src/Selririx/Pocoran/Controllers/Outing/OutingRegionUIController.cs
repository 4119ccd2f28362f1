/*
 * Sets up one region card: its name, an image loaded from an asset bundle, and one field entry per
 * region field. It then merges the clicks of all field entries into a single selection stream.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using UniRx;

using Selririx.Pocoran.Triggers;

using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Controllers.Outing
{
	public class OutingRegionUIController : UIMonoBehaviour
    {
		public string name;
		public Image image;
		public List<OutingFieldUIController> fieldUIList;

        public System.IObservable<Model.Field> OnSelectAsObservable;
        public void Initialize(Model.FieldRegion region)
        {
            name = region.name;
            SingletonMonoBehaviour<SingleAssetBundleManager>.Instance.Load<Sprite>(region.UIBundleKey)
                .Subscribe(x =>
                {
                    image.sprite = x;
                });

            foreach (var i in Enumerable.Range(0, region.field.Count))
            {
                // Fields beyond the number of slots are skipped; spare slots keep what they held
                // and still feed the merged stream.
                if (i >= fieldUIList.Count) continue;

                fieldUIList[i].Initialize(region.field[i]);
            }

            // Relies on each entry's Awake having set its click stream. ThrottleFirst lets the
            // first click through and drops any others within the next 0.1 seconds. The stream
            // stays null until Initialize runs.
            OnSelectAsObservable = Observable.Merge(fieldUIList.Select(x => x.OnPointerClickObservable)).ThrottleFirst(System.TimeSpan.FromSeconds(0.1f));
        }
    }
}
