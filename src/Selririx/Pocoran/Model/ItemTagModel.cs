/*
 * Holds a named tag group and finds a tag by name through a dictionary built lazily from tagInfos.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// アイテムのタググループ
	/// </summary>
	[System.Serializable]
	public class ItemTagModel
	{
		private bool _init = false;
		private Dictionary<string, TagInfoModel> map = new Dictionary<string, TagInfoModel>();

		public string groupName;
		public List<TagInfoModel> tagInfos;

		public string GroupName
		{
			get { return groupName; }
		}

		public List<TagInfoModel> TagInfos
		{
			get { return tagInfos; }
		}
		
		public TagInfoModel GetTagInfoModel( string tagName )
		{
			Init();

			if ( map.ContainsKey( tagName ) )
				return map[tagName];
			return null;
		}

		/// <summary>
		/// Builds the map only on the first lookup, so later changes to tagInfos are not seen; a
		/// duplicate TagName keeps the last entry.
		/// </summary>
		private void Init()
		{
			if ( !_init )
			{
				map.Clear();
				foreach ( var t in TagInfos )
				{
					map[t.TagName] = t;
				}

				_init = true;
			}
		}
	}
}
