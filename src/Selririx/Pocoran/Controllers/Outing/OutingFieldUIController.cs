/*
 * Shows one field's name and image, and turns short pointer clicks on the image into that field's
 * data. Initialize stores the field, sets the name, and loads the sprite asynchronously from the
 * asset bundle manager by the field's bundle key.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using UniRx;

using Selririx.Pocoran.Triggers;

using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Selririx.Pocoran.Controllers.Outing
{
	public class OutingFieldUIController : UIMonoBehaviour
    {
		public Text fieldName;
		public Image fieldImage;

        public Model.Field data;
        public System.IObservable<Model.Field> OnPointerClickObservable {
            get;
            private set;
        }

		public void Awake()
		{
            // data is read when a click arrives, not when Awake runs, so a click emits whichever
            // field Initialize set last.
            OnPointerClickObservable = fieldImage.OnShortPointerClickAsObservable()
                .Select(_ => data);
		}

        public void Initialize(Model.Field data)
        {
            this.data = data;
            fieldName.text = data.name;
            Debug.LogWarning(data.UIBundleKey);
            SingletonMonoBehaviour<SingleAssetBundleManager>.Instance.Load<Sprite>(data.UIBundleKey)
                .Subscribe(x =>
                {
                    fieldImage.sprite = x;
                });
        }
    }
}
