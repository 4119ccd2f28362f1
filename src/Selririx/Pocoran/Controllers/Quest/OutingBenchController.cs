/*
 * Seats the player on a bench by chaining Spine animations. A fresh sit plays SitDown1 once and
 * then loops SitDown2, while joining already in play goes straight to the SitDown2 loop. Each
 * step's completion callback starts the next step, up to the last key, which loops.
 */
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Managers.Outing;
using Photon;
using UniRx;
using Selririx.Pocoran.Triggers;

using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers.Outing;

namespace Selririx.Pocoran.Controllers.Quest
{
	public class OutingBenchController : NonTaskObjectBaseController
	{
        private string [][] animationKeys = new string[][] {
            new string [] {"SitDown1", "SitDown2"},
            new string [] { "SitDown2"}
        };
        protected override void PlayAnimation(OutingPlayerController playerController, ParticipationInfo participationInfo, bool inplay)
        {
            AnimationChain(playerController, inplay ? 1 : 0, 0);
        }

        private void AnimationChain(OutingPlayerController playerController, int i, int j)
        {
            Debug.Log("BenchAnimation!!!!!!!!!");
            // isLoop marks the last key of the row. For row 0 at j = 0, 2 <= 1 is false, so
            // SitDown1 plays once and the callback recurses with j = 1. There 2 <= 2 makes
            // SitDown2 loop, and the callback does nothing.
            var isLoop = animationKeys[i].Length <= j + 1;
            playerController.SetSkeletonAnimation(animationKeys[i][j], isLoop, () =>
            {
                if (!isLoop)
                {
                    AnimationChain(playerController, i, j + 1);
                }
            });
        }
	}
}
