/*
 * Front for shop actions: IsBuyable adds the costs of several items into one Requirement and
 * checks that total once, so a basket is judged as a whole rather than item by item. The purchase,
 * gacha, trial-item and exchange methods each create a fresh request object and hand the caller's
 * callbacks to it. The single-item Purchase wraps its item in a one-element array and defers to
 * the array overload.
 */
using System;
using UniRx;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Brains;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Managers
{
	public class ShopManager : SingletonMonoBehaviour<ShopManager>
	{
		public bool IsBuyable (params ShopItem[] items)
		{
			var needs = new Requirement() {
				requiredItems = new List<RequiredItem>()
			};
			foreach (var item in items)
			{
				var requirement = item.requirement;
				// An item without a requirement adds no cost.
				if (requirement == null)
				{
					continue;
				}
				// The level check runs per item and returns on the first failure, before any
				// totals are checked.
				if (!ApplicationMonoBehaviour<UserDataManager>.Instance.IsEnoughLevel(requirement.levelCapacity))
				{
					return false;
				}
				// Costs add up, e.g. two items needing 100 candy each require 200 candy in total.
				needs.candy += requirement.candy;
				needs.diamond += requirement.diamond;
				if (requirement.requiredItems != null && requirement.requiredItems.Count > 0)
					needs.requiredItems.AddRange (requirement.requiredItems);
			}
			return needs.IsBuyable(1);
		}

		public void Purchase (ShopRequestDao.ShopPurchaseItem[] purchaseItems, Action onComplete, Action<Exception> onError, Action<ObtainedResponse> onNext = null)
		{
			var dao = new ShopRequestDao ();
			// The request takes callbacks in the order onNext, onError, onComplete, unlike this
			// method's parameters.
			dao.Request (purchaseItems, onNext, onError, onComplete, (Func<bool>)null);
		}

		public void Purchase (ShopRequestDao.ShopPurchaseItem purchaseItem, Action onComplete, Action<Exception> onError, Action<ObtainedResponse> onNext = null)
		{
			Purchase (new ShopRequestDao.ShopPurchaseItem[]{ purchaseItem }, onComplete, onError , onNext );
		}

		public void Gacha(GachaSeries series,GachaRollType rollType,Action<GachaResultResponse> onComplete,Action<Exception> onError)
		{
			var dao = new GachaResultDao();
			dao.Request (series, rollType, onComplete, onError, null, null);
		}

		public void PurchaseTrialGachaItem (GachaTrialResult trialResult,Action<GachaTrialItemPurchaseResponse> onComplete,Action<Exception> onError)
		{
			var dao = new GachaTrialItemPurchaseDao ();
			dao.Request(trialResult,onComplete,onError,null,null);
		}
		
		public void Exchange(ItemExchangeSeriesCatalog catalog,Action onComplete,Action<Exception> onError) {
			var dao = new ItemExchangeRequestDao();
			dao.Request(catalog,null,onError,onComplete
			                          ,null);
		}
		
	}
}
