/*
 * Drives a how-to-play popup whose flow is stepped by a required PlayMakerFSM component. Start
 * advances the machine, and Init stores the close callback and starts the OnInit coroutine. Show
 * binds banner sprites into the wrapped scroll and returns the machine to idle, and OnEnd runs the
 * callback and destroys the popup. The callDispose flag, set only by Dispose, is what lets
 * OnDisable and OnDestroy release banner references and unload unused assets during that teardown.
 */
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Utils;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
	[RequireComponent(typeof(PlayMakerFSM))]
	public partial class HowToPlayScenePopupController : UIMonoBehaviour
	{
		public UICommonButton btnHeader;

		public WrapedScroll wrapedScroll;

		public List<Sprite> bannerImages;

		public CanvasGroup canvasGroup;

		private Action onClosedAction;

		private PlayMakerFSM fsm;

		public UIImageItem leftImage;

		private bool callDispose;

		private void Start()
		{
			this.fsm.GoNext();
		}

		public void Init(Action onClosedAction)
		{
			// Wrapping the callback keeps the stored field non-null after Init, even when null was
			// passed in.
			this.onClosedAction = delegate
			{
				if (onClosedAction != null)
				{
					onClosedAction();
				}
			};
			base.StartCoroutine(this.OnInit());
		}

		private void Show()
		{
			this.leftImage.gameObject.SetActive(true);
			// Each recycled item shows the sprite at its own index, so the scroll's item indices
			// must stay within bannerImages.
			this.wrapedScroll.SetUpdateAction(delegate(int index, GameObject updateItem)
			{
				Sprite texture = this.bannerImages[index];
				Image componentInChildren = updateItem.GetComponentInChildren<Image>();
				componentInChildren.sprite = texture;
			});
			this.fsm.GoIdle();
		}

		private void OnEnd()
		{
			PopupCover.Instance.blurTarget = BlurManager.State.UI;
			if (this.onClosedAction != null)
			{
				this.onClosedAction();
			}
			// Dispose must run before Destroy, because OnDisable and OnDestroy, triggered by the
			// destruction, release resources only once callDispose is true.
			this.Dispose();
			UnityEngine.Object.Destroy(base.gameObject);
		}

		private void Open()
		{
			this.fsm.SendEvent("OPEN");
		}

		private void Close()
		{
			this.leftImage.gameObject.SetActive(false);
			this.fsm.SendEvent("CLOSE");
		}

		private void Dispose()
		{
			this.btnHeader.Dispose();
			this.callDispose = true;
		}

		private void OnDisable()
		{
			if (this.callDispose)
			{
				for (int i = 0; i < this.bannerImages.Count; i++)
				{
					this.bannerImages[i] = null;
				}
				this.leftImage = null;
			}
		}

		private void OnDestroy()
		{
			if (this.callDispose)
			{
				// Unloading waits one Update frame so the destroyed object and its sprite
				// references are gone before unused assets are collected.
				Observable.NextFrame(FrameCountType.Update).Subscribe(delegate(Unit _)
				{
					Resources.UnloadUnusedAssets();
				});
			}
		}
	}
}
