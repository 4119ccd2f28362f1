/*
 * Shows a like level's label sprite, loaded from that level's own asset bundle, and publishes
 * clicks through a subject. Each load disposes the previous pending subscription, so a late sprite
 * for an older model cannot replace a newer one. Create instantiates the label prefab from
 * Resources under a given parent.
 */
using System;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using Selririx.Pocoran.Model;
using Selririx.Framework;
using Selririx.Pocoran.Utils;
using UniRx;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Managers;
using UN = UnityEngine;

namespace Selririx.Pocoran.Controller
{
	public class LikeLevelLabelController : MonoBehaviour
	{
		[SerializeField]
		private Image likeLevelLabelImage;

		[SerializeField]
		private UICommonButton likeLevelLabelButton;

		private IDisposable assetDownloadDisposable;

		public Subject<LikeLevelLabelController> OnLabelClickAsObservable = new Subject<LikeLevelLabelController>();

		public LikeLevelLabelController()
		{
		}

		private void Start()
		{
			if (this.likeLevelLabelButton != null)
			{
				// The second delegate reads the image's enabled flag, which SetVisibility keeps in
				// step with the label's visibility.
				this.likeLevelLabelButton.SetAction(delegate(UICommonButton _)
				{
					this.OnLabelClickAsObservable.OnNext(this);
				}, () => this.likeLevelLabelImage.enabled);
			}
		}

		public void SetVisibility(bool isVisible)
		{
			this.likeLevelLabelImage.gameObject.SetActive(isVisible);
			// Both flags are set because the button's check reads enabled, not the GameObject's
			// active state.
			this.likeLevelLabelImage.enabled = isVisible;
		}

		public void LoadLikeLevelLabel(LikeLevelModel likeLevelModel)
		{
			// Cancel the earlier load before anything else, including the null case, so a hidden
			// label is not shown again by an old callback.
			if (this.assetDownloadDisposable != null)
			{
				this.assetDownloadDisposable.Dispose();
				this.assetDownloadDisposable = null;
			}
			if (likeLevelModel == null)
			{
				this.SetVisibility(false);
				return;
			}
			Debug.Log("likeLevelModel.LabelAssetBundleName => " + likeLevelModel.LabelAssetBundleName);
			this.assetDownloadDisposable = SingletonMonoBehaviour<SingleAssetBundleManager>.Instance.Load<Sprite>(likeLevelModel.LabelAssetBundleName, true).Subscribe(delegate(Sprite sprite)
			{
				this.likeLevelLabelImage.sprite = sprite;
				this.SetVisibility(true);
			});
		}

		public static LikeLevelLabelController Create(Transform parent)
		{
			LikeLevelLabelController likeLevelLabelController = UN.Object.Instantiate<LikeLevelLabelController>(Resources.Load<LikeLevelLabelController>("Prefabs/Common/LikeLevelLabel"));
			// Passing false keeps the prefab's local position, rotation and scale instead of
			// preserving its world placement.
			likeLevelLabelController.transform.SetParent(parent, false);
			return likeLevelLabelController;
		}
	}
}
