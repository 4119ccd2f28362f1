using System;
using System.Collections.Generic;

using UnityEngine;

using SQLite4Unity3d;
using JsonFx.Json;

using Selririx.Framework;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Managers;
using System.Linq;

namespace Selririx.Pocoran.Model
{
	[Serializable]
	public class ItemModelTerritory : ItemModelCategorized
	{
		/// <summary>
		/// アイコン表示のための指定。画像の中心をどこにするか
		/// </summary>
		public IconPivotModel iconPivot = null;

		/// <summary>
		/// 領地モデルの場合，以下の項目が存在するので，
		/// </summary>
		public ItemTerritoryModel territoryModel = null;

		/// <summary>
		/// お家にしょうかアイテムかどうか
		/// </summary>
		public bool shinkaFlag = false;

		/// <summary>
		/// 連動情報
		/// </summary>
		public List<RendouActionModel> rendouActions = null;

		/// <summary>
		/// 領地エフェクト情報
		/// </summary>
		public ItemEffectModel effect = null;

		/// <summary>
		/// アイコン表示のための指定。画像の中心をどこにするか
		/// </summary>
		/// <returns></returns>
		public IconPivotModel GetIconPivot()
		{
			return iconPivot;
		}

		/// <summary>
		/// territoryに登録するのに必要な情報を返す
		/// </summary>
		/// <returns></returns>
		public ItemTerritoryModel GetTerritoyModel()
		{
			return territoryModel;
		}

		/// <summary>
		/// 進化アイテムかどうか
		/// </summary>
		/// <returns></returns>
		public bool GetShinkaFlag()
		{
			return shinkaFlag;
		}

		/// <summary>
		/// 連動情報を取得する
		/// </summary>
		/// <returns></returns>
		public List<RendouActionModel> GetRendouActions()
		{
			return rendouActions;
		}

		/// <summary>
		/// 領地エフェクト情報を取得する
		/// </summary>
		/// <returns></returns>
		public ItemEffectModel GetEffect()
		{
			return effect;
		}

		/// <summary>
		/// 花壇かどうか
		/// </summary>
		/// <returns><c>true</c> if this instance is flower bed; otherwise, <c>false</c>.</returns>
		public bool IsFlowerBed()
		{
			// Attribute strings match exactly and case-sensitively; "flowerBed" would not count.
			return HasAttribute && attributes.Contains( "flowerbed" );
		}

		/// <summary>
		/// 壁かどうか
		/// </summary>
		/// <returns><c>true</c> if this instance is wall; otherwise, <c>false</c>.</returns>
		public bool IsWall()
		{
			return HasAttribute && attributes.Contains( "wall" );
		}

		/// <summary>
		/// 床かどうか
		/// </summary>
		/// <returns><c>true</c> if this instance is floor; otherwise, <c>false</c>.</returns>
		public bool IsFloor()
		{
			return HasAttribute && attributes.Contains( "floor" );
		}

		/// <summary>
		/// たんなる床上領地かどうか
		/// </summary>
		/// <returns><c>true</c> if this instance is floor item; otherwise, <c>false</c>.</returns>
		public bool IsFloorItem()
		{
			// territoryModel must be non-null. Only height is tested, matching
			// ItemTerritoryModel.IsFloor.
			return territoryModel.height == 0;
		}

		/// <summary>
		/// 床か壁か
		/// </summary>
		/// <returns><c>true</c> if this instance is room base; otherwise, <c>false</c>.</returns>
		public bool IsRoomBase()
		{
			return HasAttribute && ( IsWall() || IsFloor() );
		}

		/// <summary>
		/// 玄関かどうか
		/// </summary>
		/// <returns><c>true</c> if this instance is door; otherwise, <c>false</c>.</returns>
		public bool IsDoor()
		{
			return HasAttribute && attributes.Contains( "door" );
		}

		/// <summary>
		/// 進化アイテムかどうか
		/// </summary>
		/// <returns></returns>
		public bool IsShinkaItem()
		{
			return GetShinkaFlag();
		}

		/// <summary>
		/// 壁掛けアイテムかどうか
		/// </summary>
		/// <returns><c>true</c> if this instance is wall item; otherwise, <c>false</c>.</returns>
		public bool IsWallItem()
		{
			return HasAttribute && attributes.Contains( "wallItem" );
		}

		/// <summary>
		/// おうちかどうか
		/// </summary>
		/// <returns><c>true</c> if this instance is house; otherwise, <c>false</c>.</returns>
		public bool IsHouse()
		{
			return HasAttribute && attributes.Contains( "house" );
		}

		/// <summary>
		/// エフェクトでスパインアニメーションを扱うかどうか
		/// </summary>
		/// <returns></returns>
		public bool IsSpineAnimationItem()
		{
			if( effect == null )
			{
				return false;
			}
			// Only name 1 and the tap name count, so an effect with just SpineAnimationName2 is
			// not a Spine item. The test is null, not empty, so an empty string counts as set.
			return effect.SpineAnimationName1 != null || effect.SpineAnimationNameTap != null;
		}

		/// <summary>
		/// 連動アイテムかどうか
		/// </summary>
		/// <returns></returns>
		public bool IsRendouItem()
		{
			// rendouActions must be non-null; when it is null this throws instead of returning
			// false.
			return GetRendouActions().Count != 0;
		}

		/// <summary>
		/// 領地拡張系のアイテムかどうか
		/// </summary>
		/// <returns><c>true</c> if this instance is change item; otherwise, <c>false</c>.</returns>
		public bool IsChangeItem()
		{
			// Any one of the door, house, floor or wall attributes makes this true.
			return IsDoor() || IsHouse() || IsRoomBase();
		}

        #region ISerializationCallbackReceiver implementation

		/// <summary>
		/// Raises the before serialize event.
		/// </summary>
		public override void OnBeforeSerialize()
		{
        }

		/// <summary>
		/// Raises the after deserialize event.
		/// </summary>
		public override void OnAfterDeserialize()
		{
			// Base runs first, so the inherited placement cleanup still happens. Then a pivot or
			// effect with no parsed value becomes null, so GetIconPivot and GetEffect return null
			// rather than an empty model.
			base.OnAfterDeserialize ();
			// パース失敗
			if(iconPivot != null && !iconPivot.HasValue)
			{
				iconPivot = null;
			}
			if(effect != null && !effect.HasValue)
			{
				effect = null;
			}
        }

        #endregion
	}
}
