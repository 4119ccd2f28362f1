using UnityEngine;
using System;
using Selririx.Pocoran.Models;
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controller;

namespace Selririx.Pocoran.Controer
{
	/// <summary>
	/// 距離判定による取り除き.
	/// </summary>
	[Serializable]
	public class DistanceRemoveCondition : PlayerBasedRemoveCondition
	{
		[SerializeField]
		private float distance = 1.0f;

		/// <summary>
		/// 一定の距離になったら、解除する.
		/// </summary>
		/// <returns><c>true</c>, if satisfy was ised, <c>false</c> otherwise.</returns>
		/// <param name="player">Player.</param>
		/// <param name="removable">Removable.</param>
		public override bool IsSatisfy (OutingPlayerController player, RemovableObstacle removable)
		{
			var pos1 = player.Pivot.position;
			// Measured from the player's pivot to the obstacle's transform, not between the two
			// root transforms.
			var dist = Vector3.Distance (pos1, removable.transform.position);
			// Strict comparison: at exactly the threshold (1.0 by default) the condition is not
			// met.
			return (dist < distance);
		}
	}
}
