/*
 * Holds inspector-set display settings for one contest phase of an entered coordinate: a title
 * format, the phase label for non-hosts, an action button image and two drop-button visibility
 * flags. Code only reads these values. The title is formatted from the contest model's name, round
 * name and round number.
 */
using System;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Model.Coordinate;
using UnityEngine;

namespace Selririx.Pocoran.Controller.Coordinate
{
    /// <summary>
    /// コンテストにエントリーしたコーデのフェーズ毎の表示設定
    /// </summary>
    [Serializable]
    public class ContestEntryViewData
    {
        [SerializeField]
        private ContestPhase phase;

        /// <summary>見出しの書式 {0}:コンテスト名 {1}:ラウンド名 {2}:ラウンド</summary>
        [SerializeField]
        private string titleFormat = "{0} {1}";

        /// <summary>ホスト以外に見せるフェーズ名</summary>
        [SerializeField]
        private string phaseString;

        [SerializeField]
        private Sprite actionButtonImage;

        [SerializeField]
        private bool isDropButtonVisibled;

        [SerializeField]
        private bool isDropButtonTextVisibled;

        public ContestPhase Phase { get { return phase; } }

        public Sprite ActionButtonImage { get { return actionButtonImage; } }

        public bool IsDropButtonVisibled { get { return isDropButtonVisibled; } }

        public bool IsDropButtonTextVisibled { get { return isDropButtonTextVisibled; } }

        public string GetTitleText(CoordinateContestModel contestModel)
        {
            // With the default "{0} {1}", a contest name A and round name B give "A B"; the round
            // number shows only if the format uses {2}. A null format gives an empty string.
            return string.Format(titleFormat ?? string.Empty, contestModel.ContestName, contestModel.RoundName, contestModel.RoundNumber);
        }

        public string GetPhaseString()
        {
            return phaseString;
        }
    }
}
