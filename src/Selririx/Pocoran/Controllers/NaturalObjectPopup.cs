/*
 * Popup offering a single item button for a natural object. While it is open the camera cannot
 * move; Close restores camera movement and destroys the popup.
 */
using UnityEngine;
using System;
using UniRx;
using UniRx.Triggers;
using UnityEngine.EventSystems;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Model;
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using UnityEngine.UI;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Managers;

namespace Selririx.Pocoran.Controllers
{
	public class NaturalObjectPopup : UIMonoBehaviour
	{
		public NaturalObjectPopupButton buttonPrefab;
		public RectTransform buttonContainer;
		public SoundManager openSound;

		private readonly Subject<NaturalObjectPopupButton> onDrag = new Subject<NaturalObjectPopupButton>();
		private readonly Subject<NaturalObjectPopupButton> onClick = new Subject<NaturalObjectPopupButton>();

		public IObservable<NaturalObjectPopupButton> OnDragButtonObservable
		{
			get
			{
				return onDrag.AsObservable();
			}
		}

		public IObservable<NaturalObjectPopupButton> OnClickButtonObservable
		{
			get
			{
				return onClick.AsObservable();
			}
		}

		public void Init(ItemModelAvailable master, OwnedCommodity ownedItem, Action onCancel = null)
		{
			SingletonMonoBehaviour<CameraMoveManager>.Instance.stopCameraMove = true;

			if (openSound != null) {
				var soundManager = Instantiate (openSound);
				soundManager.Play ();
				soundManager.DestroyOnFinish ();
			}

			var popupButton = Instantiate(buttonPrefab);
			popupButton.gameObject.transform.SetParent(buttonContainer, false);

			popupButton.Init(master, ownedItem);

			// The button's drag and click events are forwarded into subjects that are exposed as
			// observables. AddTo ties each connection to this object, so destroying the popup
			// disconnects them.
			popupButton.dragObject
				.OnDragObservable
				.Select(_ => popupButton)
				.Multicast(onDrag)
				.Connect()
				.AddTo(gameObject);

			popupButton.dragObject
				.GetComponent<Button>()
				.OnClickAsObservable()
				.Select(_ => popupButton)
				.Multicast(onClick)
				.Connect()
				.AddTo(gameObject);

			// The first left-button press while the button is not the EventSystem's selected
			// object counts as a cancel. onCancel runs if it was given and the popup closes;
			// FirstOrDefault makes this happen only once.
			this.UpdateAsObservable()
				.Where(_ => Input.GetMouseButtonDown(0) && popupButton.gameObject != EventSystem.current.currentSelectedGameObject)
				.FirstOrDefault()
				.Subscribe(_ => {
					if (onCancel != null)
					{
						onCancel();
					}
					Close();
				}).AddTo(gameObject);
				

			// Adds a NaviComponent if none is present and sets its target id from the item master
			// id.
			this.GetOrAddComponent<Controller.NaviComponent>(this.gameObject).SetTargetId("remove_" + master.id);
		}

		public void Close()
		{
			SingletonMonoBehaviour<CameraMoveManager>.Instance.stopCameraMove = false;

			Destroy (this.gameObject);
		}
	}
}
