/*
 * Holds inspector-set header colors and round sprites for contest voting screens;
 * ContestRoundUIController.SetRound reads its header colors and round sprite list. The properties
 * are read-only views of the serialized fields.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
    public class VoteSettingComponent : Framework.CustomMonoBehaviour
    {
        [SerializeField]
        private Color separatorLineColor;
        [SerializeField]
        private Color headerLeftColor;
        [SerializeField]
        private Color headerRightColor;
        [SerializeField]
        private Color headerLeftNameColor;
        [SerializeField]
        private Color headerResultNameColor;
        [SerializeField]
        private List<ContestRoundUIController.RoundAndSprite> roundSprites;
        public Color SeparatorLineColor
        {
            get { return separatorLineColor; }
        }

        public Color HeaderLeftColor
        {
            get { return headerLeftColor; }
        }

        public Color HeaderRightColor
        {
            get { return headerRightColor; }
        }

        public Color HeaderLeftNameColor
        {
            get { return headerLeftNameColor; }
        }

        public Color HeaderResultNameColor
        {
            get { return headerResultNameColor; }
        }

        /// <summary>
        /// Returns the list itself, so a caller that keeps it, as SetRound does, sees later changes
        /// to the serialized list.
        /// </summary>
        public List<ContestRoundUIController.RoundAndSprite> RoundSprites
        {
            get { return roundSprites; }
        }
    }
}
