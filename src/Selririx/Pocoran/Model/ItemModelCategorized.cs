using System;
using System.Collections.Generic;

using UnityEngine;

using SQLite4Unity3d;
using JsonFx.Json;

using Selririx.Framework;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Managers;

namespace Selririx.Pocoran.Model
{
	[Serializable]
	public class ItemModelCategorized : ItemModelAvailable
	{
		public string category;
		public string subCategory;
		public bool lightFlag;
		public List<GroupInfoModel> groupInfos = null;

		public List<string> attributes;

		/// <summary>
		/// 特殊装飾表示用
		/// 対象にだけつけるフィールドなので、PersistenceUtilityをCreate、BulkInsertでインポートしているか確認
		/// </summary>
		public List<string> specialDispType = null;

		public const string TabFormat = "{0}-{1}";

		public string GetCategory()
		{
			return category;
		}

		public string GetSubCategory()
		{
			return subCategory;
		}

		public bool GetLightFlag()
		{
			return lightFlag;
		}

		public List<GroupInfoModel> GetGroupInfos()
		{
			return groupInfos;
		}

		public List<string> GetAttributes()
		{
			return attributes;
		}

		public List<string> GetSpecialDispType()
		{
			return specialDispType;
		}

		/// <summary>
		/// attributes が null ではなく要素数あるかどうか
		/// </summary>
		/// <value><c>true</c> if has attribute; otherwise, <c>false</c>.</value>
		public bool HasAttribute {
			get {
				return attributes != null && attributes.Count > 0;
			}
		}

		/// <summary>
		/// group_info が null ではなく要素数あるかどうか
		/// </summary>
		/// <returns><c>true</c> if has group_info; otherwise, <c>false</c>.</returns>
		public bool HasGroupInfo() {
			// Always true once GetTabKeys returns, because the category key is added first; this
			// does not test whether groupInfos has any entries.
			return GetTabKeys() != null && GetTabKeys().Count > 0;
		}

		/// <summary>
		/// specialDispType が null ではなく要素数あるかどうか
		/// </summary>
		/// <returns><c>true</c> has a special disp type.</returns>
		public bool HasSpecialDispType()
		{
			return GetSpecialDispType() != null && GetSpecialDispType().Count > 0;
		}

		List<string> tabKeys;
		/// <summary>
		/// group_info の group_name-tag_name形式のリスト
		/// 主に UI で使われる
		/// </summary>
		/// <returns>The tab keys.</returns>
		public List<string> GetTabKeys()
		{
			// Built once and cached; later changes to category, subCategory or groupInfos are not
			// reflected.
			if( tabKeys == null )
			{
				tabKeys = new List<string>();
				// Example: category "a" and subCategory "b" give "a-b".
				tabKeys.Add( string.Format( TabFormat, category, subCategory ) );
				// groupInfos must be non-null here. tabKeys is assigned before this call, so if it
				// throws, later calls return a list holding only the category key.
				GetGroupInfos().ForEach( a => 
	                {
						tabKeys.Add( string.Format( TabFormat, a.GroupName, a.TagName ) );
	                } );
			}
			return tabKeys;
		}

		/// <summary>
		/// group_nameが"color"のアイテムの情報のを返す
		/// </summary>
		/// <returns>The color info.</returns>
		public GroupInfoModel GetColorInfo()
		{
			// Since HasGroupInfo is effectively always true, a null result here means no group has
			// that name.
			if( HasGroupInfo() )
			{
				return GetGroupInfos().Find( a => a.IsColor );
			} 
			return null;
		}

		/// <summary>
		/// group_nameが"season"のアイテムの情報を返す
		/// </summary>
		/// <returns>The season info.</returns>
		public GroupInfoModel GetSeasonInfo()
		{
			if( HasGroupInfo() )
			{
				return GetGroupInfos().Find( a => a.IsSeason );
			} 
			return null;
		}

		/// <summary>
		/// group_nameが"tokusyu"のアイテムの情報を返す
		/// </summary>
		/// <returns>The tokusyu info.</returns>
		public GroupInfoModel GetTokusyuInfo()
		{
			if( HasGroupInfo() )
			{
				return GetGroupInfos().Find( a => a.IsTokusyu );
			} 
			return null;
		}

		/// <summary>
		/// group_nameが"type"のアイテムの情報を返す
		/// </summary>
		/// <returns>The type info.</returns>
		public GroupInfoModel GetTypeInfo()
		{
			if( HasGroupInfo() )
			{
				return GetGroupInfos().Find( a => a.IsType );
			} 
			return null;
		}

		public override void OnAfterDeserialize ()
		{
			base.OnAfterDeserialize ();

			// An empty list becomes null so that null checks and HasSpecialDispType agree.
			if( specialDispType != null && specialDispType.Count == 0 ) { specialDispType = null; }
		}
	}
}
