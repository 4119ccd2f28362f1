using System;
using Selririx.Framework;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controller;

namespace Selririx.Pocoran.Controer
{
	/// <summary>
	/// プレイヤーの状態に付与して、目的オブジェクトの消去する条件判定.
	/// </summary>
	[Serializable]
	public abstract class PlayerBasedRemoveCondition : CustomMonoBehaviour
	{
		/// <summary>
		/// 条件を満たしているかどうか.
		/// </summary>
		/// <returns><c>true</c>, if satisfy was ised, <c>false</c> otherwise.</returns>
		/// <param name="player">Player.</param>
		/// <param name="removable">Removable.</param>
		public abstract bool IsSatisfy (OutingPlayerController player, RemovableObstacle removable);
	}
}
