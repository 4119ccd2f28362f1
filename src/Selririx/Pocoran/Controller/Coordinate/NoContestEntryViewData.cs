/*
 * Holds inspector-set display settings for one contest phase when the user has no entry. Each
 * text, message format and button sprite has a host and a non-host variant, chosen by isHostUser.
 * The title uses the same format rule as the entered case, and the message inserts the next entry
 * period string as {0}.
 */
using System;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Model.Coordinate;
using UnityEngine;

namespace Selririx.Pocoran.Controller.Coordinate
{
    /// <summary>
    /// コンテストにエントリーしていない時のフェーズ毎の表示設定
    /// </summary>
    [Serializable]
    public class NoContestEntryViewData
    {
        [SerializeField]
        private ContestPhase phase;

        /// <summary>見出しの書式 {0}:コンテスト名 {1}:ラウンド名 {2}:ラウンド</summary>
        [SerializeField]
        private string titleFormat = "{0} {1}";

        /// <summary>本文の書式 (ホスト) {0}:次のエントリー開始</summary>
        [SerializeField]
        private string hostMessageFormat;

        /// <summary>本文の書式 (ホスト以外) {0}:次のエントリー開始</summary>
        [SerializeField]
        private string guestMessageFormat;

        [SerializeField]
        private Sprite hostButtonSprite;

        [SerializeField]
        private Sprite guestButtonSprite;

        [SerializeField]
        private string hostPhaseText;

        [SerializeField]
        private string guestPhaseText;

        public ContestPhase Phase { get { return phase; } }

        public string GetTitleText(CoordinateContestModel contestModel)
        {
            // Example: the default "{0} {1}" gives contest name, a space, then round name; a null
            // format gives an empty string.
            return string.Format(titleFormat ?? string.Empty, contestModel.ContestName, contestModel.RoundName, contestModel.RoundNumber);
        }

        public string GetMessageText(bool isHostUser, CoordinateContestModel contestModel)
        {
            // Hosts and non-hosts get different message formats for the same phase.
            var format = isHostUser ? hostMessageFormat : guestMessageFormat;
            // Example: a format "Next: {0}" becomes "Next: " followed by GetNextEntryPeriodString;
            // a null format gives an empty string.
            return string.Format(format ?? string.Empty, contestModel.GetNextEntryPeriodString());
        }

        public Sprite GetButtonSprite(bool isHostUser)
        {
            // Returns null when the chosen sprite was not assigned in the inspector.
            return isHostUser ? hostButtonSprite : guestButtonSprite;
        }

        public string GetPhaseText(bool isHostUser)
        {
            // Returns null when the chosen text was not assigned.
            return isHostUser ? hostPhaseText : guestPhaseText;
        }
    }
}
