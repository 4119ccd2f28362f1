using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;
using System;
using UnityEngine;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// 障害物消滅できる条件
	/// </summary>
	[Serializable]
	public class NaturalObjectRemoveRequirement
	{
		/// <summary>
		/// 自然オブジェクトID
		/// </summary>
		public long naturalObjectId;
		/// <summary>
		/// 条件
		/// </summary>
		public Requirement requirement;
	}
}
