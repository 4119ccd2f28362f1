using System;

using UnityEngine;

using SQLite4Unity3d;
using JsonFx.Json;

using Selririx.Framework;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Managers;
using System.Globalization;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// アイテム情報モデルのクラスです
	/// </summary>
	/// <remarks>
	/// 親フォルダ内で行う初期設定によって受け取る情報は変わります．
	/// </remarks>
	[Serializable]
	public class ItemModel : RecordBase, ISerializationCallbackReceiver
	{
		[PrimaryKey]
		public long id;
		public string name;
		public string bundleId;
		public string description;
		public string kind;

		// KindがIn-Memory対象
		ItemKind _kind = ItemKind.Null;
		// KindのTextがIn-Memory対象
		string _kindText { get; set; }

		/// <summary>
		/// アイテムのID
		/// </summary>
		/// <returns></returns>
		public long GetItemId()
		{
			return id;
		}

		/// <summary>
		/// アイテムの名前
		/// </summary>
		/// <returns></returns>
		public string GetItemName()
		{
			return name;
		}

		/// <summary>
		/// バンドルID
		/// </summary>
		/// <returns></returns>
		public string GetBundleId()
		{
			return bundleId;
		}

		/// <summary>
		/// 種類
		/// </summary>
		/// <returns></returns>
		public string GetKind()
		{
			return kind;
		}

		/// <summary>
		/// アイテムのENumを返す
		/// </summary>
		/// <returns></returns>
		public ItemKind GetItemKind()
		{
			// The parse result is cached. Null here means not parsed yet.
			if( _kind == ItemKind.Null )
			{
				try
				{
					// kind is title-cased with the current culture before parsing, e.g. "avatar"
					// becomes "Avatar". ToTitleCase leaves all-caps words as they are, so
					// "BUILDING" still parses. Null or unknown text throws and falls back to
					// Other. Text "null" parses to Null and is parsed again on every call.
					_kind = ( ItemKind )Enum.Parse( typeof( ItemKind ), CultureInfo.CurrentCulture.TextInfo.ToTitleCase( GetKind() ) );
				}
				catch( Exception )
				{
					_kind = ItemKind.Other;
				}
			}
			return _kind;
		}

		/// <summary>
		/// アバターアイテムか
		/// </summary>
		/// <returns>The avatar item.</returns>
		public bool IsAvatarItem {
			get {
				return GetItemKind() == ItemKind.Avatar;
			}
		}

		/// <summary>
		/// インテリアアイテムか
		/// </summary>
		/// <returns>The interior item.</returns>
		public bool IsInteriorItem {
			get {
				return GetItemKind() == ItemKind.Interior;
			}
		}

		/// <summary>
		/// お庭アイテムか
		/// </summary>
		/// <returns>The garden item.</returns>
		public bool IsGardenItem {
			get {
				return GetItemKind() == ItemKind.Garden;
			}
		}

		/// <summary>
		/// フードアイテムか
		/// </summary>
		/// <returns>The food item.</returns>
		public bool IsFoodItem {
			get {
				return GetItemKind() == ItemKind.Food;
			}
		}

		/// <summary>
		/// フラワーアイテムか
		/// </summary>
		/// <returns>The flower item.</returns>
		public bool IsFlowerItem {
			get {
				return GetItemKind() == ItemKind.Flower;
			}
		}

		/// <summary>
		/// シードアイテムか
		/// </summary>
		/// <returns>The seed item.</returns>
		public bool IsSeedItem {
			get {
				return GetItemKind() == ItemKind.Seed;
			}
		}

		/// <summary>
		/// ガーデニングアイテムか
		/// </summary>
		/// <returns><c>true</c>, if gardening item was ised, <c>false</c> otherwise.</returns>
		public bool IsGardeningItem {
			get {
				return GetItemKind() == ItemKind.Gardening;
			}
		}

		/// <summary>
		/// アスレチックアイテムか
		/// </summary>
		/// <returns><c>true</c>, if athletics item, <c>false</c> otherwise.</returns>
		public bool IsAthleticsItem {
			get {
				return GetItemKind() == ItemKind.Athletics;
			}
		}

		/// <summary>
		/// ガチャチケットアイテムか
		/// </summary>
		/// <returns><c>true</c>, if ticket item, <c>false</c> otherwise.</returns>
		public bool IsTicketItem {
			get {
				return GetItemKind() == ItemKind.Ticket;
			}
		}

		/// <summary>
		/// アイテムの種類の文字列を返す
		/// Kindというフィールド作っちゃったからこんな名前に、、
		/// </summary>
		/// <returns>The kind text.</returns>
		public string GetKindText()
		{
			// Every branch, including default, sets non-empty text, so the switch runs only on the
			// first call.
			if( string.IsNullOrEmpty( _kindText ) )
			{
				switch( GetItemKind() )
				{
					case ItemKind.Avatar:
						_kindText = "お着替えアイテム";
						break;
					case ItemKind.Interior:
						_kindText = "お部屋アイテム";
						break;
					case ItemKind.Garden:
						_kindText = "お庭アイテム";
						break;
					case ItemKind.Flower:
						_kindText = "お花";
						break;
					case ItemKind.Seed:
						_kindText = "花の種";
						break;
					case ItemKind.Food:
						_kindText = "食べ物";
						break;
					case ItemKind.Athletics:
						_kindText = "アスレチックアイテム";
						break;
					case ItemKind.Gardening:
						_kindText = "整備アイテム";
						break;
					case ItemKind.Ticket:
						_kindText = "ガチャチケット";
						break;
					default:
						_kindText = "その他";
						break;
				}
			}
			return _kindText;
		}

		/// <summary>
		/// 所持アイテムかどうかを返します
		/// </summary>
		/// <value>The is owned item.</value>
		/// <remarks>
		/// 所領アイテムとは，以下のアイテムのこと
		/// Avatar: お着替えアイテム
		/// Interior: お部屋アイテム
		/// Garden: お庭アイテム（TerritoryModel対象のアイテム）
		/// それ以外は消耗品なので，一緒に扱うと非常に辛いため，分類わけ体制。
		/// </remarks>
		public bool IsIdentifiedItem {
			get {
				// Only Avatar, Interior and Garden count here. Ticket and Other are neither
				// identified nor commodity items.
				switch( GetItemKind() )
				{
					case ItemKind.Avatar:
						return true;
					case ItemKind.Interior:
						return true;
					case ItemKind.Garden:
						return true;
					default:
						return false;
				}
			}
		}

		/// <summary>
		/// 消費者アイテムかどうかを返します
		/// </summary>
		/// <value>The is commodity item.</value>
		/// <remarks>
		/// 消費系アイテムとは，以下のアイテムのこと
		/// Food: 食べ物
		/// Gardening: 整備アイテム
		/// Flower: お花
		/// Seed: 花の種
		/// Athletics: アスレチックアイテム
		/// </remarks>
		public bool IsCommodityItem {
			get {
				// Ticket is excluded here as well as from IsIdentifiedItem.
				switch( GetItemKind() )
				{
					case ItemKind.Food:
					case ItemKind.Gardening:
					case ItemKind.Flower:
					case ItemKind.Seed:
					case ItemKind.Athletics:
						return true;
					default:
						return false;
				}
			}
		}

		/// <summary>
		/// 解説
		/// </summary>
		/// <returns></returns>
		public string GetDesctiption()
		{
			return description;
		}

		/// <summary>
		/// 表示用バンドルID
		/// </summary>
		/// <returns></returns>
		public string GetDispBundleId()
		{
			// Derived bundle ids only add a suffix, e.g. "chair01" becomes "chair01_disp_png". The
			// login bonus id uses "_bonus_png" and the prefab id uses "_prefab".
			return GetBundleId() + "_disp_png";
		}

		/// <summary>
		/// ログインボーナス表示用バンドルID
		/// </summary>
		/// <returns></returns>
		public string GetLoginBonusBundleId()
		{
			return GetBundleId() + "_bonus_png";
		}

		/// <summary>
		/// Prefab用バンドルID
		/// </summary>
		/// <returns></returns>
		public string GetPrefabBundleId()
		{
			return GetBundleId() + "_prefab";
		}

        #region ISerializationCallbackReceiver implementation

		/// <summary>
		/// Raises the before serialize event.
		/// </summary>
		public virtual void OnBeforeSerialize()
		{
		}

		/// <summary>
		/// Raises the after deserialize event.
		/// </summary>
		public virtual void OnAfterDeserialize()
		{
		}
		#endregion

		/// <summary>
		/// Null is the not-yet-parsed marker used by GetItemKind. Values 11 to 14 are shop tab
		/// groupings kept in the same enum.
		/// </summary>
		public enum ItemKind
		{
			Avatar = 0,
			Interior = 1,
			Garden = 2,
			Food = 3,
			Gardening = 4,
			Flower = 5,
			Seed = 6,
			Athletics = 7, // 遊具
			Ticket = 8,
			Other = 9,
			Null = 10,
			// お庭ショップのタブ分類 (GardenShopItem.ParseToKind)
			BUILDING = 11,
			DECORATION = 12,
			EVENT = 13,
			RECOMMEND = 14,
		}
	}
}
