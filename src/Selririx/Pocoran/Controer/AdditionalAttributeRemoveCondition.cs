/*
 * Decides an obstacle-removal condition by matching the profile's manekinEffect entries against
 * the configured attributes. A null or empty attribute list counts as satisfied, and a profile
 * with no effects fails.
 */
using System;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using UnityEngine;

namespace Selririx.Pocoran.Controer
{
	/// <summary>
	/// 特定性格になっている場合、解除.
	/// </summary>
	[Serializable]
	public class AdditionalAttributeRemoveCondition : PlayerBasedRemoveCondition
	{
		[SerializeField]
		private List<string> attributes;
	
		public override bool IsSatisfy (OutingPlayerController player, RemovableObstacle removable)
		{
			if(attributes.IsNullOrEmpty()){ return true; }

			var profile = ApplicationMonoBehaviour<Selririx.Pocoran.Managers.UserDataManager>.Instance.GetProfile();
			var current = profile.manekinEffect;
			if(current.IsNullOrEmpty())
			{
				return false;
			}

			// Any one shared string satisfies the check. For example, attributes ["a","b"] and
			// effects ["b"] return true at the inner match.
			for (int i = 0; i < current.Length; i++) 
			{
				var currentItem = current [i];

				for (int j = 0; j < attributes.Count; j++) 
				{ 
					if (attributes[j] == currentItem)
					{
						return true;
					}
				}
			}
			return false;
		}
	}
}
