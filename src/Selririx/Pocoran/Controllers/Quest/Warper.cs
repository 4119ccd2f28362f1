/*
 * Plays a chain of PlayerAnimation steps on a participating player and teleports them. The
 * teleport happens at once, or after the last step when waitForAnimeComplete is set. Participation
 * for that player is removed when the final step completes.
 */
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Outing;
using Selririx.Pocoran.Controllers.Quest;
using Selririx.Pocoran.Models;
using System;
using UnityEngine;
namespace Selririx.Pocoran.Controllers.Quest
{
	public class Warper : NonTaskObjectBaseController
	{
		[SerializeField]
		private PlayerAnimation[] animes;
		[SerializeField]
		private Teleporter teleporter;
		[SerializeField]
		private bool waitForAnimeComplete;
		public override bool ShouldPlayLastStandAnimation
		{
			get
			{
				return false;
			}
		}
		protected override void PlayAnimation(OutingPlayerController player, ParticipationInfo participationInfo, bool inplay)
		{
			this.PlayAnime(participationInfo.photonPlayer, player, 0);
			if (!this.waitForAnimeComplete)
			{
				this.teleporter.Fly(player, (Action)null);
			}
		}
		private void PlayAnime(PhotonPlayer photonPlayer, OutingPlayerController player, int idx = 0)
		{
			// Each step's completion callback starts the next step, so the steps play in array
			// order. animes must hold at least one step, since index 0 is read first.
			this.animes[idx].Play(player, delegate
			{
				if (idx == this.animes.Length - 1)
				{
					// Removal happens only after the last step finishes, whichever teleport timing
					// is used.
					base.RemoveParticipation(photonPlayer);
					if (this.waitForAnimeComplete)
					{
						this.teleporter.Fly(player, (Action)null);
					}
				}
				else
				{
					this.PlayAnime(photonPlayer, player, idx + 1);
				}
			});
		}
	}
}
