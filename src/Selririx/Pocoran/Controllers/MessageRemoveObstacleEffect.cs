/*
 * When a removable obstacle plays its default effect, shows the configured message through
 * AlertManager at the non-bottom position.
 */
using Selririx.Pocoran.Manager;
using UnityEngine;

namespace Selririx.Pocoran.Controllers
{
	/// <summary>
	/// 障害物の消滅時にメッセージを表示するエフェクト.
	/// </summary>
	public class MessageRemoveObstacleEffect : Controller.RemoveObstacleEffectBase
	{
		[SerializeField]
		private string message;

		public override void PlayDefaultEffect ()
		{
			AlertManager.Instance.ShowAlert(message,isBottom:false);
		}
	}
}
