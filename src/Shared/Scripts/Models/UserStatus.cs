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
		[PrimaryKey]
		public long userAccountId;
		public long diamond;
		public long candy;
		public long exp;
		public long weeklyLikeCount;
		public long likeLevelId;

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
			if (model == null || model.likeCount < weeklyLikeCount)
			{
				return master.GetLikeLevelByCount(weeklyLikeCount);
			}
			return model;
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
