/*
 * List button for an item exchange series. It loads the banner from an asset bundle, sets the new
 * badge from IsNew, and unloads the bundle once the image is enabled.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Selririx.Pocoran.Controllers.Common;
using UnityEngine.UI;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Util;

namespace Selririx.Pocoran.Controllers.Shop
{
	public class ItemExchangeSeriesListButton : UIImageButton
	{
		public UIImageItem image;

		public ItemExchangeSeries info;
		public Image imgNew; 

		public void SetInfo (ItemExchangeSeries info, DateTime now)
		{
			this.info = info;
			image.LoadFromAssetBundle (info.imageUrl, false, null);
			imgNew.enabled = info.IsNew (now);

			// The release coroutine starts right after the load begins and waits for the image to
			// become enabled.
			StartCoroutine (ReleaseBundle (this.info.imageUrl.ToLower ()));
		}

		private	IEnumerator ReleaseBundle (string bundle_id)
		{
			while (!image.spriteImage.enabled) {
				yield return null;
			}

			AssetBundleManager.Instance.UnloadAssetBundle (bundle_id);

			yield break;
		}
	}
}
