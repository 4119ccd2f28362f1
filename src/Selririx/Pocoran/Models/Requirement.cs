/*
 * Bundles the costs of a purchase or exchange: candy, diamond, a level and lists of items to pay
 * and to wear. It checks them against the player's state through UserDataManager and each
 * RequiredItem. IsBuyable runs the balance check, then each required item for the bulk count, then
 * the level, and stops at the first failure. Paying is split between ConsumeDiamondAndCandy and
 * ConsumeCommodityItems, which are called separately.
 */
using System;
using System.Collections.Generic;

using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Models {
	[Serializable]
	public class Requirement {
		/// <summary>
		/// 必要カモチーフ.
		/// </summary>
		public long candy;
		/// <summary>
		/// 必要ミエル数
		/// </summary>
		public long diamond;
		/// <summary>
		/// 必要レベル
		/// </summary>
		public long levelCapacity;
		/// <summary>
		/// 必要ミエルリスト.
		/// </summary>
		public List<RequiredItem> requiredItems;
		/// <summary>
		/// 着回し必要ミエルID
		/// </summary>
		public List<RequiredWearItem> requiredWearItems;

		/// <summary>
		/// ユーザーの所持金を考慮しないで静的に購入可能かを判定する。
		/// </summary>
		/// <returns>購入可能ならば true</returns>
		/// <param name="count">Count.</param>
		public bool IsBuyable(int count = 1) {
			// ダイヤとキャンディの残高チェック
			if (!ApplicationMonoBehaviour<UserDataManager>.Instance.IsRequire(this)) {
				return false;
			}
			// アイテム残高、バルク数
			int aryLength = (requiredItems != null) ? requiredItems.Count : 0;
			for (int ii = 0; ii < aryLength; ii++) {
				if (!requiredItems[ii].IsBuyable(count)) {
					return false;
				}
			}
			// 必要レベル
			return IsLevelEnough();
		}

		/// <summary>
		/// 必要レベルに達しているか
		/// </summary>
		/// <returns>必要レベルに達していたらtrue</returns>
		public bool IsLevelEnough() {
			// A levelCapacity of zero or less means there is no level gate, so the manager is not
			// asked.
			return (levelCapacity <= 0) || ApplicationMonoBehaviour<UserDataManager>.Instance.IsEnoughLevel(levelCapacity);
		}

		/// <summary>
		/// 必要なアイテム類を満たしているかどうか。購入ボタンなどでガチャリと確認する場合はこちら。
		/// </summary>
		public bool IsRequireOK() {
			return IsBuyable();
		}

		public void ConsumeDiamondAndCandy() {
			ApplicationMonoBehaviour<UserDataManager>.Instance.ConsumeRequirement(this);
		}

		public void ConsumeCommodityItems() {
			int aryLength = (requiredItems != null) ? requiredItems.Count : 0;
			for (int ii = 0; ii < aryLength; ii++) {
				requiredItems[ii].ConsumeCommodityItem();
			}
		}

		/// <summary>
		/// 必要な着回しアイテム
		/// </summary>
		public bool IsWearItemEquiped(bool isOrCondtion) {
			// No wear requirements, or no outfit at all, counts as satisfied; only the first
			// outfit's equipped IDs are compared.
			if (requiredWearItems == null || requiredWearItems.Count == 0) {
				return true;
			}
			var outfits = ApplicationMonoBehaviour<UserDataManager>.Instance.GetOutfit();
			if (outfits.Count == 0) {
				return true;
			}
			List<long> items = outfits[0].GetEquipedItemId();
			// With isOrCondtion true, any one required item being worn is enough; with false,
			// every one must be worn.
			if (isOrCondtion) {
				return requiredWearItems.Exists(x => x.IsEquiped(items));
			}
			else {
				return requiredWearItems.TrueForAll(a => a.IsEquiped(items));
			}
		}
	}
}
