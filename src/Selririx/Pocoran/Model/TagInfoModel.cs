/*
 * Serializable tag entry with a tag name, display name and bundle id; ItemTagModel indexes these
 * entries by TagName.
 */
using System;
using UnityEngine;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// アイテムのタグ情報
	/// </summary>
	[System.Serializable]
	public class TagInfoModel
	{
		public string tagName;
		public string showName;
		public string bundleId;

		public string TagName { get { return tagName; } }
		public string ShowName { get { return showName; } }
		public string BundleId { get { return bundleId; } }
	}
}
