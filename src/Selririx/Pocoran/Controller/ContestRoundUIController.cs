/*
 * Fills a contest round header with the round name, header colors from a shared
 * VoteSettingComponent, and an icon chosen by round number from that component's sprite list.
 */
using System;
using System.Collections.Generic;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
    public class ContestRoundUIController : Framework.UIMonoBehaviour
    {
        [SerializeField]
        private List<RoundAndSprite> roundSprites;

        [SerializeField]
        private Image roundIcon;

        [SerializeField]
        private Text roundName;

        [SerializeField]
        private Image headerLeftImage;

        [SerializeField]
        private Image headerRightImage;

        public void SetRound(ContestRound contestRound, VoteSettingComponent setting)
        {
            this.roundName.text = contestRound.contestRoundName;
            this.roundSprites = setting.RoundSprites;
            roundName.color = setting.HeaderLeftNameColor;
            headerLeftImage.color = setting.HeaderLeftColor;
            headerRightImage.color = setting.HeaderRightColor;
            // Find returns the first entry whose round equals the contest round, so with
            // duplicates the earlier entry wins; when nothing matches, roundIcon keeps whatever
            // sprite it already had.
            var round = this.roundSprites.Find(x => x.round == contestRound.round);
            if (round != null)
            {
                this.roundIcon.sprite = round.sprite;
            }
        }
        /// <summary>
        /// Serializable so the pairs can be edited in an inspector list.
        /// </summary>
        [Serializable]
        public class RoundAndSprite
        {
            public int round;
            public Sprite sprite;
        }
    }
}
