/*
 * Records one discount effect activation and compares activations by result, user and next
 * activation time.
 */
using System;

namespace Selririx.Pocoran.Model
{
    /// <summary>
    /// 割引効果の詳細
    /// </summary>
    [Serializable]
    public class SystemEffectActivation
    {
        /// <summary>
        /// 割引効果発動の結果
        /// </summary>
        public bool result;

        /// <summary>
        /// 効果発動したユーザーのアカウントID
        /// </summary>
        public long userId;

        /// <summary>
        ///効果終了日時
        /// </summary>
        public DateTime effectEndAt;

        /// <summary>
        /// 次回効果発動可能日時
        /// </summary>
        public DateTime maybeNextEffectAt;

		public override string ToString()
		{
			return "Result : " + result + " UserId : " + userId + " EndAt : " + effectEndAt + "NextAt : " + maybeNextEffectAt;
		}

		public override bool Equals(object obj) 
		{
			if (obj == null || this.GetType() != obj.GetType())
			{
				return false;
			}
			var target = (SystemEffectActivation) obj;

			// effectEndAt is left out of the comparison, so two activations that differ only in
			// their end time are equal.
			if (this.result != target.result || this.userId != target.userId || this.maybeNextEffectAt != target.maybeNextEffectAt)
			{
				return false;
			}

            return true;
        }

        public override int GetHashCode()
        {
            // The hash is built only from fields that Equals also compares, so equal instances
            // hash alike. Since false hashes to 0, every instance whose result is false hashes to
            // 0.
            return result.GetHashCode() * userId.GetHashCode();
        }
    }
}
