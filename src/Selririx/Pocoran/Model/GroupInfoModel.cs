using System;
using JsonFx.Json;

using Selririx.Framework;
using Selririx.Pocoran.Managers;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// グループ情報のモデルです
	/// </summary>
	[Serializable]
	public class GroupInfoModel
	{
		/// <summary>
		/// Member names are compared as strings against groupName, so renaming one changes which
		/// groups the Is checks match; server data must use exactly these spellings.
		/// </summary>
		public enum Name
		{
			color,
			season,
			tokusyu,
			type
		}

	    public string groupName;
	    public string tagName;
		
		/// <summary>
		/// グループ名を返します
		/// </summary>
		/// <returns>The group name.</returns>
		public string GroupName
		{
			get
			{
				return groupName;
			}
		}
		
		/// <summary>
		/// タグ名を返します
		/// </summary>
		/// <returns>The tag name.</returns>
		public string TagName
		{
			get
			{
				return tagName;
			}
		}
		
		/// <summary>
		/// Gets a value indicating whether this group is color.
		/// </summary>
		/// <value><c>true</c> if this instance is color; otherwise, <c>false</c>.</value>
		public bool IsColor 
		{
			get
			{
				// Ordinal, case-sensitive comparison: "Color" does not count as color.
				return GroupName == Name.color.ToString();
			}
		}

		/// <summary>
		/// Gets a value indicating whether this group is season.
		/// </summary>
		/// <value><c>true</c> if this instance is season; otherwise, <c>false</c>.</value>
		public bool IsSeason
		{
			get
			{
				return GroupName == Name.season.ToString();
			}
		}

		/// <summary>
		/// Gets a value indicating whether this group is tokusyu.
		/// </summary>
		/// <value><c>true</c> if this instance is tokusyu; otherwise, <c>false</c>.</value>
		public bool IsTokusyu
		{
			get
			{
				return GroupName == Name.tokusyu.ToString();
			}
		}

		/// <summary>
		/// Gets a value indicating whether this group is type.
		/// </summary>
		/// <value><c>true</c> if this instance is type; otherwise, <c>false</c>.</value>
		public bool IsType
		{
			get
			{
				return GroupName == Name.type.ToString();
			}
		}

		/// <summary>
		/// If GetItemTag returns null for GroupName, the chained call throws
		/// NullReferenceException.
		/// </summary>
		public TagInfoModel GetTagInfoModel()
		{
			return ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemTag( GroupName ).GetTagInfoModel( TagName );
		}
	}
}
