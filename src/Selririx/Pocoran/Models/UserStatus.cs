/*
 * Holds one user's currencies, experience and like statistics, keyed by userAccountId in SQLite.
 * The nullable first-purchase time is copied to a private string in OnBeforeSerialize and parsed
 * back in OnAfterDeserialize, because Unity's serializer cannot store a nullable DateTime. A
 * static PlayerPrefs value keeps the last weekly like count the client saw, separate from any
 * record.
 */
using System;
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;
using SQLite4Unity3d;
using UnityEngine;

namespace Selririx.Pocoran.Models
{
	/// <summary>
	/// ユーザーの所持ダイヤ・キャンディ・経験値
	/// </summary>
	[Serializable]
	public class UserStatus : RecordBase, ISerializationCallbackReceiver
	{
		private const string StoredWeeklyLikeCountKey = "stored_weekly_like_count";

		[PrimaryKey]
		public long userAccountId;
		public long diamond;
		public long candy;
		public long exp;
		public long weeklyLikeCount;
		public long likeLevelId;
		/// <summary>友だちの数</summary>
		public long friendCount;
		/// <summary>コーデにもらったいいねの数</summary>
		public long outfitLikeCount;

		[SerializeField]
		private string firstPurchasedAt;

		[JsonFx.Json.JsonName("firstPurchasedAt")]
		public DateTime? FirstPurchasedAt { get; set; }

		/// <summary>
		/// 週間いいね数から現在の好感度レベル
		/// </summary>
		public LikeLevelModel GetCurrentLikeLevel()
		{
			var master = ApplicationMonoBehaviour<ServerMasterManager>.Instance;
			LikeLevelModel model = master.GetLikeLevelById(likeLevelId);
			// Falls back to a lookup by count when the ID is unknown, or when the weekly count has
			// passed the level's likeCount.
			if (model == null || model.likeCount < weeklyLikeCount)
			{
				return master.GetLikeLevelByCount(weeklyLikeCount);
			}
			return model;
		}

		/// <summary>
		/// 前回確認した週間いいね数(好感度レベルが上がったかの判定用)
		/// </summary>
		public static long StoredWeeklyLikeCount
		{
			// A missing key reads as 0, but long.Parse throws if the stored text is not a number.
			get { return long.Parse(PlayerPrefs.GetString(StoredWeeklyLikeCountKey, "0")); }
			set
			{
				PlayerPrefs.SetString(StoredWeeklyLikeCountKey, value.ToString());
				PlayerPrefs.Save();
			}
		}

		public static void ClearStoredWeeklyLikeCount()
		{
			// After deletion the getter reads 0 again.
			PlayerPrefs.DeleteKey(StoredWeeklyLikeCountKey);
			PlayerPrefs.Save();
		}

		public void OnBeforeSerialize()
		{
			firstPurchasedAt = ValueUtils.DateTimeToString(FirstPurchasedAt);
		}

		public void OnAfterDeserialize()
		{
			FirstPurchasedAt = ValueUtils.ParseDateTimeOpt(firstPurchasedAt);
		}
	}
}
