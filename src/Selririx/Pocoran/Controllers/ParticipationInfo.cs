/*
 * Pairs a participant's action point with their Photon player. It answers, by ID comparison,
 * whether the participant is the local player, and it looks up the participant's player controller
 * through the player manager.
 */
using System;
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Controllers
{
	[Serializable]
	public class ParticipationInfo
	{
        public ActionPoint actionPoint;
		public PhotonPlayer photonPlayer;

		public bool IsMine{
			get { return photonPlayer.ID == PhotonNetwork.player.ID;}
		}

        /// <summary>
        /// This reads straight through actionPoint, so actionPoint must be set before the property
        /// is used.
        /// </summary>
        public int JoinIndex { get { return actionPoint.index; } }

        public ParticipationInfo(ActionPoint actionPoint, PhotonPlayer photonPlayer)
        {
            this.actionPoint = actionPoint;
            this.photonPlayer = photonPlayer;
        }
        public ParticipationInfo(){}

        public OutingPlayerController GetPlayerController(){
            return SingletonMonoBehaviour<OutingPlayerManager>.Instance.FindPlayer(photonPlayer.ID);
        }
	}
}
