using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;
using System;
using UnityEngine;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// 島の解放条件
	/// </summary>
	[Serializable]
	public class IslandRequirement
	{
		/// <summary>
		/// 領地オーダー
		/// </summary>
		public long islandOrder;
		/// <summary>
		/// 条件
		/// </summary>
		public Requirement requirement;
	}
}
