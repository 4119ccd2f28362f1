/*
 * Looks up the action URL of the first banner for the placement named in the inspector, filtered
 * by the current time and the user's status.
 */
using System;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using UnityEngine;

namespace Selririx.Pocoran.Common
{
	public class UrlComponent : Framework.CustomMonoBehaviour
	{
		[SerializeField]
		string placement;

		public string GetUrl()
		{
			string result = null;

			BannerModel.Placement placementBannerModel;
			try
			{
				// Parse throws for an empty, null or unknown placement name, and null is then
				// returned without querying banners.
				placementBannerModel = (BannerModel.Placement)(int)System.Enum.Parse(typeof(BannerModel.Placement), placement);
			}
			catch (Exception)
			{
				return result;
			}

			// The callback writes into result, which is returned once GetTime returns; with no
			// matching banner it stays null.
			DateTimeManager.Instance.GetTime
			(
				(now)=>
				{
					UserStatus status = UserDataManager.Instance.GetStatus();
					List<BannerModel> models = ServerMasterManager.Instance.GetBanners(now, placementBannerModel, status);

					if (models.Count > 0)
					{
						result = models[0].actionUrl;
					}
				}
			);
			return result;
		}
	}
}
