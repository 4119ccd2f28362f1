using System;
using System.Collections.Generic;

using UnityEngine;

using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Util;

namespace Selririx.Pocoran.Models {
	/// <summary>
	/// 商品を表現する情報を持つクラス。
	/// </summary>
	[Serializable]
	public class Showcase : ISerializationCallbackReceiver {
		/// <summary>
		/// 公開開始日時.
		/// </summary>
		[SerializeField]
		string startAt;

		/// <summary>
		/// JsonFx binds the startAt key to this property. Unity's serializer uses the string field,
		/// which is parsed in OnAfterDeserialize.
		/// </summary>
		[JsonFx.Json.JsonName("startAt")]
		public DateTime? StartAt {
			get;
			set;
		}

		/// <summary>
		/// 公開終了日時.
		/// </summary>
		[SerializeField]
		string endAt;

		[JsonFx.Json.JsonName("endAt")]
		public DateTime? EndAt {
			get;
			set;
		}

		/// <summary>
		/// ショーケース名.
		/// </summary>
		public string name;

		/// <summary>
		/// 説明.
		/// </summary>
		public string description;

		/// <summary>
		/// ShopItem のリストを辞書のリストに変換する
		/// </summary>
		/// <param name="shopItemList">Shop item list.</param>
		/// <typeparam name="T">The 1st type parameter.</typeparam>
		public static List<Dictionary<string, object>> GetDictionaryList<T>(List<T> shopItemList) where T : ShopItem {
			// Always returns a list, empty when the input is null. Each item becomes one
			// dictionary built by the controller for T, in input order.
			List<Dictionary<string, object>> dicItemList = new List<Dictionary<string, object>>();

			if (shopItemList != null) {
				int len = shopItemList.Count;
				for (int ii = 0; ii < len; ii++) {
					dicItemList.Add(TabShopItemController<T>.CreateDictionary(shopItemList[ii]));
				}
			}

			return dicItemList;
		}

		/// <summary>
		/// 期間中ならtrueを返す.
		/// </summary>
		/// <returns>期間中かどうか</returns>
		/// <param name="currentDateTime">基準になる日時.</param>
		public bool IsPeriod(DateTime currentDateTime) {
			if (StartAt != null) {
				// Both bounds are inclusive, and a null bound leaves that side open.
				if (currentDateTime < StartAt.Value) {
					return false;
				}

			}

			if (EndAt != null) {
				if (currentDateTime > EndAt.Value) {
					return false;
				}
			}

			return true;
		}

		/// <summary>Raises the before serialize event.</summary>
		public virtual void OnBeforeSerialize() {
			// Unity serializes only the string fields, so the nullable DateTimes are copied into
			// them before saving.
			startAt = ValueUtils.DateTimeToString(StartAt);
			endAt = ValueUtils.DateTimeToString(EndAt);
		}
		/// <summary>Raises the after deserialize event.</summary>
		public virtual void OnAfterDeserialize() {
			// The Opt parser lets an absent bound become null, which IsPeriod treats as unbounded.
			StartAt = ValueUtils.ParseDateTimeOpt(startAt);
			EndAt = ValueUtils.ParseDateTimeOpt(endAt);
		}
	}
}
