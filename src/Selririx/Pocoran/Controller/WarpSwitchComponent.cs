/*
 * Jumps the outing player to a random send position when collider2D is clicked and a player
 * exists, and can move the camera to that position. Initialzie wires up the click; it runs from
 * Start unless isAutoInit is cleared, and then callers invoke it themselves.
 */
#region using

using System;
using System.Linq;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Triggers;
using UniRx;
using UnityEngine;

#endregion

namespace Selririx.Pocoran.Controller
{
	public class WarpSwitchComponent : Framework.CustomMonoBehaviour
	{
		[SerializeField]
		private Collider2D collider2D;
		
		[SerializeField]
		private Vector3[] sendPositions;

		[SerializeField]
		private int height;

		[SerializeField]
		private bool isAutoInit = true;

		[SerializeField]
		private bool isCameraFocus = true;

		void Start ()
		{
			if(isAutoInit)
			{
				Initialzie();
			}
		}

		/// <summary>
		/// Throttle passes a click only after 1 ms with no further click, so a quick burst yields
		/// one warp.
		/// </summary>
		public void Initialzie()
		{
			//タップでワープ
			collider2D.OnPointerClickEventAsObservable().Where(_=>OutingPlayerManager.Instance.PlayerController != null)
				.Throttle(TimeSpan.FromMilliseconds(1))
				.Subscribe(_ => Warp())
				.AddTo(this);
		}

		private void Warp()
		{
			var player = OutingPlayerManager.Instance.PlayerController;

			var to = sendPositions[new System.Random().Next(0, sendPositions.Length)];
			player.JumpSync(height, to);
			
			if (isCameraFocus)
			{
				Framework.SingletonMonoBehaviour<CameraMoveManager>.Instance.Move(to, 1.0f);
			}
		}
	}
}
