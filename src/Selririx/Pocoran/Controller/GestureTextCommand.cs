/*
 * Shows a text balloon just below the executing player's overhead point. It reads textEasePair,
 * closes itself after displayDuration and calls onCompleted on close. A new Execute closes the
 * previous balloon first. Another text or player-UI command closes the current one.
 */
using UnityEngine;
using System;
using Selririx.Pocoran.Controllers;
using UniRx;

namespace Selririx.Pocoran.Controller
{
	public class GestureTextCommand : GestureCommand
	{
		[SerializeField]
		private TextEasePair textEasePair;
		[SerializeField]
		private float displayDuration;
		[SerializeField]
		private float doScaleDuration = 0.3f;

		private CommonTextBalloon textBalloon;
	
		public override void Execute(OutingPlayerController executePlayer, Action onCompleted)
		{
            // Closing the old balloon also fires its own OnClose, so the previous gesture's
            // onCompleted runs.
            if (textBalloon != null)
            {
                textBalloon.Close();
            }

            // Chained setup: a 0.25 second linear scale-in, tip at the bottom centre, white at 60%
            // alpha, and auto-close after displayDuration.
            textBalloon = Selririx.Framework.SingletonMonoBehaviour<Selririx.Pocoran.Managers.Outing.PlayerBalloonManager>.Instance.CreateTextBalloon().DoScale(0.25f, DG.Tweening.Ease.Linear, true).SetTipPoint(CommonTextBalloon.TipPoint.DownCenter).SetBalloonColor(new UnityEngine.Color(1, 1, 1, 0.6f)).OnClose(_ => onCompleted()).SetAutoClose(displayDuration);

			// Follows the overhead point one unit lower, so (2,5,0) puts the balloon at (2,4,0);
			// the subscription ends with the balloon.
			executePlayer.Overhead.ObserveEveryValueChanged(x => x.position)
                                  .SubscribeWithState(textBalloon.transform, (x, t) => t.position = new UnityEngine.Vector3(x.x, x.y - 1f, x.z))
                                  .AddTo(textBalloon.gameObject);

            textBalloon.ReadMessage(textEasePair);
		}

        public override void OnOtherExecute(OutingPlayerController executePlayer, GestureCommand other)
        {
            if (other.IsMatchType<GestureTextCommand, GesturePlayerUICommand>() && textBalloon != null)
            {
                textBalloon.Close();
            }
        }
	}
}
