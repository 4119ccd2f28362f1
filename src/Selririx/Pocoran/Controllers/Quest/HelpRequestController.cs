/*
 * Sends a help request position to every client through a buffered Photon RPC, so players who join
 * later also receive it. Each client spawns a balloon at that position and forwards its taps into
 * one shared subject, exposed by OnTapHelpBalloonAsObservable.
 */
using System;
using Selririx.Framework;
using Selririx.Pocoran.Controllers;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran.Controllers.Quest
{
    /// <summary>
    /// SOS要請コントローラ
    /// </summary>
    public class HelpRequestController : CustomMonoBehaviour
    {
        [SerializeField]
        private PhotonView _photonView;
        public PhotonView photonView
        {
            get
            {
                // Looks up the PhotonView on first use when none is assigned in the inspector.
                if (_photonView == null)
                {
                    _photonView = PhotonView.Get(this);
                }
                return _photonView;
            }
        }

        // SOS吹き出しのUIのプレハブ
        public PlayerBalloonController helpBalloonPrefab;

        // UIの親
        public RectTransform helpBalloonParent;

        /// <summary>
        /// SOSを相手に送る
        /// </summary>
        public void HelpRequest(Vector3 adventPoint)
        {
            // SOS通知を送る
            photonView.RPC("RecievedHelpRequestRPC", PhotonTargets.AllBuffered, adventPoint);
        }

        /// <summary>
        /// SOSを受け取った
        /// </summary>
        [PunRPC]
        private void RecievedHelpRequestRPC(Vector3 adventPoint)
        {
            // SOS吹き出し生成
            var helpBalloon = PlayerBalloonController.Create<PlayerBalloonController>(helpBalloonPrefab, helpBalloonParent);
            // Sets the balloon's position to the requested world point.
            helpBalloon.SetPosition(adventPoint);
			
			OnTapHelpBalloonAsObservable().TakeUntilDestroy(helpBalloon.gameObject);
			// The call above creates onTapHelpBalloon if needed, so Multicast always gets a
			// subject; Connect starts forwarding this balloon's taps into it.
			helpBalloon.OnTapBalloonObservable.Multicast(onTapHelpBalloon).Connect();
        }
		
        // SOS吹き出しタップ時
        private Subject<Unit> onTapHelpBalloon;
        public System.IObservable<Unit> OnTapHelpBalloonAsObservable()
        {
            return onTapHelpBalloon ?? (onTapHelpBalloon = new Subject<Unit>());
        }
    }
}
