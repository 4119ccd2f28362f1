/*
 * Item model that adds two flags: limited and default.
 */
using System;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// 期間限定・デフォルト情報を持つアイテムモデル
	/// </summary>
	[Serializable]
	public class ItemModelLimited : ItemModel
	{
		public bool isLimited;

		public bool isDefault;
	}
}
