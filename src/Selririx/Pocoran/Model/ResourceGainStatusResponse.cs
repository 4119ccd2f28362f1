namespace Selririx.Pocoran.Model
{
	using Selririx.Pocoran.Manager;

	/// <summary>
	/// プレゼント獲得状況.
	/// </summary>
	public class ResourceGain {

		/// <summary>
		/// 最大数.
		/// </summary>
		public long maxToFriend		= 0;
		/// <summary>
		/// 最大数.
		/// </summary>
		public long maxToOther		= 0;

		/// <summary>
		/// 獲得数.
		/// </summary>
		public long obtainedToFriend	= 0;
		/// <summary>
		/// 獲得数.
		/// </summary>
		public long obtainedToOther		= 0;

		/// <summary>
		/// 合計の獲得数が上限に達していれば true.
		/// </summary>
		public bool IsLimit {
			get {
				// Sums are compared, so one side can be over its own maximum without reaching the
				// total. With friend 5/3 and other 0/5, 5 >= 8 is false while IsLimitToFriend is
				// true.
				return obtainedToFriend + obtainedToOther >= maxToFriend + maxToOther;
			}
		}

		/// <summary>
		/// フレンドからの獲得数が上限に達していれば true.
		/// </summary>
		public bool IsLimitToFriend {
			get {
				// With a maximum of 0 this is always true.
				return obtainedToFriend >= maxToFriend;
			}
		}

		/// <summary>
		/// フレンド以外からの獲得数が上限に達していれば true.
		/// </summary>
		public bool IsLimitToOther {
			get {
				return obtainedToOther >= maxToOther;
			}
		}
	}

	/// <summary>
	/// プレゼント獲得状況.
	/// </summary>
	public class ResourceGainStatusResponse {
		/// <summary>
		/// ごあいさつプレゼント.
		/// </summary>
		public ResourceGain	greeting;
		/// <summary>
		/// 水やりプレゼント.
		/// </summary>
		public ResourceGain	watering;
	}
}
