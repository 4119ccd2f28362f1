/*
 * Describes a place that an item links to; its type string decides when the place is open and how
 * it opens. IsPeriod checks StartAt and EndAt for event, gacha, exchange and shop types and the
 * weekday for the seven day names. It always fails for other and always passes for the rest.
 * MoveScene checks IsPeriod first. It then loads a shop scene chosen by item kind, a gacha or
 * exchange detail scene for the series found by VendorId, or a level through PhotonUtil. StartAt
 * and EndAt pass through private strings in the serialization callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;
using JsonFx.Json;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// 場所モデル
	/// </summary>
	[System.Serializable]
	public class PlacementModel : ISerializationCallbackReceiver
	{
		// 場所の種別
		public const string TypeNormal = "normal";          // 通常の場所
		/// <summary>
		/// Type values matched by the Is… properties with exact, case-sensitive comparison, so
		/// "Event" matches none of them.
		/// </summary>
		public const string TypeEvent = "event";            // イベント場所
		public const string TypeShop = "shop";              // ショップ場所
		public const string TypeGacha = "gacha";            // ガチャ場所
		public const string TypeExchange = "exchange";      // 交換所
		public const string TypeOther = "other";            // その他場所
		                                                    // 曜日場所(friday,monday,saturday,sunday,thursday,tuesday,wednesday)

		public string type;

		/// <summary>
		/// Depending on type, selects the gacha series, the exchange series or the level passed to
		/// PhotonUtil.
		/// </summary>
		public long vendorId;

		// 曜日のリスト
		public static List<string> Days = new List<string>
		{
			"friday",
			"monday",
			"saturday",
			"sunday",
			"thursday",
			"tuesday",
			"wednesday"
		};

		/// <summary>
		/// False for a null or empty type; such a place still passes IsPeriod, because no type
		/// check matches it.
		/// </summary>
		public bool HasValue
		{
			get { return !String.IsNullOrEmpty( type ); }
		}

		public string Type { get { return type; } }      // 種別

		[JsonName("startAt")]
		public DateTime StartAt { get; set; }    // 開始日時

		[JsonName("endAt")]
		public DateTime EndAt { get; set; }      // 終了日時

		public long VendorId { get { return this.vendorId; } }       // ベンダーID(ItemModelのid)

		/// <summary>
		/// 通常場所タイプですか?
		/// </summary>
		public bool IsNormalType
		{
			get { return Type == TypeNormal; }
		}

		/// <summary>
		/// イベント場所タイプですか?
		/// </summary>
		public bool IsEventType
		{
			get { return Type == TypeEvent; }
		}

		/// <summary>
		/// Shop元場所タイプですか?
		/// </summary>
		public bool IsTypeShop
		{
			get { return Type == TypeShop; }
		}

		/// <summary>
		/// ガチャ場所タイプですか?
		/// </summary>
		public bool IsTypeGacha
		{
			get { return Type == TypeGacha; }
		}

		/// <summary>
		/// 交換所タイプですか
		/// </summary>
		public bool IsTypeExchange
		{
			get { return Type == TypeExchange; }
		}

		/// <summary>
		/// その他タイプですか
		/// </summary>
		public bool IsOtherType
		{
			get { return Type == TypeOther; }
		}

		/// <summary>
		/// 曜日タイプですか
		/// </summary>
		public bool IsDayType
		{
			// Only exact lowercase names match, the same form IsPeriod compares against, e.g.
			// DayOfWeek.Friday becomes "friday".
			get { return Days.Contains( Type ); }
		}

		/// <summary>
		/// 時間内に居る
		/// </summary>
		/// <returns></returns>
		public bool IsPeriod( DateTime now )
		{
			// 指定した時間に起動できる
			if ( IsEventType || IsTypeGacha || IsTypeExchange || IsTypeShop )
			{
				// Both bounds are inclusive, so a moment equal to EndAt still counts as in period.
				return StartAt <= now && now <= EndAt;
			}

			// 起動したい曜日なら起動
			if ( IsDayType )
				return Type == now.DayOfWeek.ToString().ToLower();

			// その他はfalse
			if ( IsOtherType )
			{
				// other is never in period, while normal, empty and unknown types always are.
				return false;
			}

			// その他
			return true;
		}

		/// <summary>
		/// 新着ガチャ？
		/// </summary>
		/// <param name="now"></param>
		/// <returns></returns>
		public bool IsNewGachaItem( DateTime now )
		{
			// Only gacha places can be new, and a missing series counts as not new.
			if ( IsTypeGacha )
			{
				var g = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetGachaSeries( VendorId );
				if ( g != null )
					return g.IsNew( now );
			}
			return false;
		}

		/// <summary>
		/// 新着交換所？
		/// </summary>
		/// <param name="now"></param>
		/// <returns></returns>
		public bool IsNewExchangeItem( DateTime now )
		{
			// Mirrors the gacha check with the exchange series found by VendorId.
			if ( IsTypeExchange )
			{
				var g = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemExchangeSeries( VendorId );
				if ( g != null )
					return g.IsNew( now );
			}
			return false;
		}

		/// <summary>
		/// プレゼント表示
		/// </summary>
		/// <returns></returns>
		public bool IsPresent()
		{
			// True for every type but shop, gacha and exchange, including day, other and empty
			// types.
			return !IsTypeShop && !IsTypeGacha && !IsTypeExchange;
		}

		/// <summary>
		/// 入場制限条件を満たしているか
		/// </summary>
		/// <returns></returns>
		public bool IsEntryLevelEnough()
		{
			return true;
		}

		/// <summary>
		/// シーンに移動できる？
		/// </summary>
		/// <param name="kind"></param>
		/// <param name="now"></param>
		/// <returns></returns>
		public bool MoveScene( ItemModel.ItemKind kind, DateTime now, long itemId )
		{
			// 時間内に居ない
			if ( !IsPeriod( now ) )
			{
				// A place outside its period never loads a scene, whatever its type.
				return false;
			}

			// Every scene load gets the item id under "itemId"; gacha and exchange loads also add
			// the series under "info".
			Dictionary<string, object> values = new Dictionary<string, object>();
			values["itemId"] = itemId;

			// ショッピング場所
			if ( IsTypeShop )
			{
				// Item kinds not listed here fall through; a shop place matches no later branch,
				// so it returns false.
				switch ( kind )
				{
				case ItemModel.ItemKind.Avatar:
					ApplicationMonoBehaviour<SceneManager>.Instance.Load( SceneManager.SceneName.AvatarShop, values );
					return true;
				case ItemModel.ItemKind.Interior:
					ApplicationMonoBehaviour<SceneManager>.Instance.Load( SceneManager.SceneName.InteriorItemShop, values );
					return true;
				case ItemModel.ItemKind.Garden:
				case ItemModel.ItemKind.Gardening:
				case ItemModel.ItemKind.Athletics:
					ApplicationMonoBehaviour<SceneManager>.Instance.Load( SceneManager.SceneName.GardenShop, values );
					return true;
				}
			}

			// ガチャ場所
			if ( IsTypeGacha )
			{
				// idに関連付いているガチャがあるか？
				var m = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetGachaSeries( VendorId );
				// With no series for VendorId nothing loads and the method returns false.
				if ( m != null )
				{
					values["info"] = m;
					ApplicationMonoBehaviour<SceneManager>.Instance.Load( SceneManager.SceneName.GachaDetail, values );
					return true;
				}
			}
			// 交換所
			else if ( IsTypeExchange )
			{
				// idに関連付いている交換所があるか？
				var m = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemExchangeSeries( VendorId );
				if ( m != null )
				{
					values["info"] = m;
					ApplicationMonoBehaviour<SceneManager>.Instance.Load( SceneManager.SceneName.ItemExchangeDetail, values );
					return true;
				}
			}
			// シーンに移動
			else if ( IsNormalType || IsEventType || IsDayType )
			{
				// Normal, event and day places load the level by VendorId and ignore the item
				// kind; an empty type passes IsPeriod but reaches no branch and returns false.
				PhotonUtil.LoadLevel( VendorId );
				return true;
			}

			return false;
		}

		[SerializeField] private string startAt;
		[SerializeField] private string endAt;

		// ISerializationCallbackReceiverの実装

		public virtual void OnBeforeSerialize()
		{
			startAt = StartAt.ToString();
			endAt = EndAt.ToString();
		}

		public virtual void OnAfterDeserialize()
		{
			StartAt = ValueUtils.ParseDateTime( startAt );
			// The end time is parsed with DateTime.MaxValue passed as an extra argument, which the
			// start time does not get.
			EndAt = ValueUtils.ParseDateTime( endAt, DateTime.MaxValue );
		}
	}
}
