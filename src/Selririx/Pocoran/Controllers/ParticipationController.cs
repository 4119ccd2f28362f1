/*
 * Keeps the list of participants, each identified by their Photon player ID, plus whether the
 * local player is one of them. Add and Remove update the list and, if an increase or decrease
 * subject has been set, publish the change. SetParticipationInfos replaces the whole list by
 * calling Add for each entry.
 */
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;
using UniRx;

namespace Selririx.Pocoran.Controllers
{
    public class ParticipationController
	{
        private Subject<ParticipationInfo> onIncreasePlayer;
        private Subject<ParticipationInfo> onDecreasePlayer;

		public bool IsParticipating {get; private set;}

        /// <summary>
        /// 参加者リスト.
        /// </summary>
        public List<ParticipationInfo> participationInfos = new List<ParticipationInfo>();

        public void SetPlayerConnectedAction()
        {
        }
        
        /// <summary>
        /// 更新.
        /// </summary>
        /// <param name="info">Info.</param>
        public void Add(ParticipationInfo info)
        {
            if (info == null)
            {
                return;
            }
            // The local flag is set even when the entry turns out to be a duplicate.
            if (info.IsMine)
            {
                IsParticipating = true;
            }

            // Duplicates are detected by Photon player ID. The first entry stored for an ID is
            // kept, and later ones are ignored without an event.
            ParticipationInfo participationInfo = participationInfos.Find(x => x.photonPlayer.ID == info.photonPlayer.ID);
            if (participationInfo == null)
            {
                participationInfos.Add(info);
                if (onIncreasePlayer != null)
                {
                    onIncreasePlayer.OnNext(info);
                }
            }
        }
        
        /// <summary>
        /// 解消.
        /// </summary>
        /// <param name="removePlayer">Remove player.</param>
        public void Remove(PhotonPlayer removePlayer)
        {
            // The local flag is cleared whenever the local player is removed, even if no entry for
            // that player exists.
            if (PhotonNetwork.player.ID == removePlayer.ID)
            {
                IsParticipating = false;
            }
            if (participationInfos.Count > 0)
            {
                ParticipationInfo removeInfo = participationInfos.Find(x => x.photonPlayer.ID == removePlayer.ID);
                // When no match is found, removeInfo is null, Remove returns false and no decrease
                // event is raised.
                bool isRemoved = participationInfos.Remove(removeInfo);
                if (isRemoved && onDecreasePlayer != null)
                {
                    onDecreasePlayer.OnNext(removeInfo);
                }
            }
        }

        public void RemoveAll()
        {
            // The loop runs backwards because each Remove call shrinks the list.
            for (int i = participationInfos.Count - 1; i >= 0; i--)
            {
                Remove(participationInfos[i].photonPlayer);
            }
        }
        
        /// <summary>
        /// 参加情報リストの設定.
        /// </summary>
        /// <param name="infos">Infos.</param>
        public void SetParticipationInfos(ParticipationInfo[] infos)
        {
            // Clear raises no decrease events and leaves IsParticipating unchanged. The Add calls
            // that follow raise an increase event for each new entry.
            participationInfos.Clear();
            foreach (var info in infos)
            {
                Add(info);
            }
        }
        
        public ActionPoint GetActionPoint(PhotonPlayer targetPlayer)
        {
            var info = participationInfos.Find(x => x.photonPlayer.ID == targetPlayer.ID);
            // Returns null when the player is not listed.
            return info != null? info.actionPoint : null;
        }

        public bool IsParticipated(int index)
        {
            // The join index is the index of the participant's action point.
            return participationInfos.Find(x => x.JoinIndex == index) != null;
        }
    }
}
