/*
 * Switches every NavMeshObstacle and Renderer under this object, inactive ones included, on or off
 * together. It keeps the state in isEnable so that Change() can flip it.
 */
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// 移動の障害物(NavMeshObstacle)と見た目をまとめて出し入れする
	/// </summary>
	public class ObstacleEnabler : MonoBehaviour
	{
		public bool isEnable = true;

		/// <summary>今と逆にする</summary>
		public void Change()
		{
			Change(!isEnable);
		}

		public void Change(bool enable)
		{
			isEnable = enable;
			foreach (NavMeshObstacle obstacle in GetComponentsInChildren<NavMeshObstacle>(true))
			{
				obstacle.enabled = enable;
			}
			foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true))
			{
				renderer.enabled = enable;
			}
		}
	}
}
