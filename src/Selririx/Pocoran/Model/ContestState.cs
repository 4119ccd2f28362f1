/*
 * Works out, from a contest's rounds and the managed current time, which round is live and what
 * phase it is in. It also compares such snapshots, so that a change of contest, round or phase can
 * be detected. The constructor does all the work once and the fields are never refreshed, so a new
 * instance must be built to see a later time.
 */
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Models;
using UniLinq;

namespace Selririx.Pocoran.Model
{
    /// <summary>
    /// コンテストの状態
    /// </summary>
    public class ContestState {
		/// <summary>
		/// 状態遷移用の比較対象用変数
		/// </summary>
		public ContestModel contest;

        /// <summary>
        /// 開催しているか
        /// </summary>
        public bool isOpen;
		
        /// <summary>
        /// 回
        /// </summary>
        public ContestRound round;
		
        /// <summary>
        /// フェーズ
        /// </summary>
        public ContestPhase phase;
		
        /// <summary>
        /// 未消化で時間順のラウンド
        /// </summary>
        public System.Collections.Generic.List<ContestRound> remainingSortedRounds;
		
        public ContestState(ContestModel contest) {
            this.contest = contest;
            var now = DateTimeManager.Instance.GetManagedTime();
            // Rounds are ordered by their round number, and the walk below treats lower numbers as
            // earlier rounds.
            remainingSortedRounds = contest.contestRound.OrderBy(r => r.round).ToList();
            var toRemainEndCount = 0;
            // Example: rounds 1, 2 and 3 with phases End, End and a live phase give a count of 2,
            // then round 3 becomes current and the loop stops.
            for (var i = 0; i < remainingSortedRounds.Count; i++) {
                var cr = remainingSortedRounds[i];
                var phase = cr.GetPhase(now);
                if (phase == ContestPhase.End) {
                    toRemainEndCount++;
                    continue;
                }
                // フェーズ外は取得しない
                this.isOpen = true;
                this.round = cr;
                this.phase = phase;
                break;
            }
            // Only the ended rounds before the first live one are dropped. If every round has
            // ended, the list ends up empty, isOpen stays false and round stays null.
            remainingSortedRounds.RemoveRange(0, toRemainEndCount);
        }
		
		
        public override bool Equals(object obj) {
            if (obj == null || this.GetType() != obj.GetType()) {
                return false;
            }
			
            var target = (ContestState) obj;
            if (this.contest.contestId != target.contest.contestId || this.phase != target.phase ||
                (this.round == null ? target.round != null : target.round == null || this.round.contestRoundId != target.round.contestRoundId)) {
                return false;
            }
			
            return true;
        }
		
        public override int GetHashCode() {
            // Equal states give the same product, because they share the contest id, the round id
            // and the phase; a null round counts as 1.
            return (int) (this.contest.contestId *(this.round == null ? 1 : this.round.contestRoundId) * phase.GetHashCode());
        }
    }
}
