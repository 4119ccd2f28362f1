/*
 * Profile record for one user, keyed by userAccountId in SQLite; the two arrays marked Ignore stay
 * out of the table. GetFriendId falls back to the numeric account ID. CreateUpdateJson builds the
 * request body for a profile update, and SetData applies the same four values to the local copy.
 * The like-level lookup reads the ServerMasterManager singleton, so that instance must exist
 * before it is called.
 */
using System;
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Utils;
using SQLite4Unity3d;

namespace Selririx.Pocoran.Models
{
	/// <summary>
	/// ユーザーのプロフィール
	/// </summary>
	[Serializable]
	public class UserProfile : RecordBase
	{
		[PrimaryKey]
		public long userAccountId;
		public string name;
		public string biography;
		public string visit;
		public string come;
		public string friendId;
		public long level;
		public long homeId;
		public long weeklyLikeCount;
		public long likeLevelId;
		[Ignore]
		public string[] manekinEffect;
		/// <summary>
		/// 獲得したトロフィー
		/// </summary>
		[Ignore]
		public UserTrophy[] trophies = new UserTrophy[0];

		public string GetName()
		{
			return name;
		}

		public string GetBiography()
		{
			return biography;
		}

		public string GetVisit()
		{
			return visit;
		}

		public string GetCome()
		{
			return come;
		}

		/// <summary>
		/// フレンド検索に使うID(なければユーザーID)
		/// </summary>
		public string GetFriendId()
		{
			// Null and empty both fall back: with friendId "" and userAccountId 42 the result is
			// "42".
			return string.IsNullOrEmpty(friendId) ? userAccountId.ToString() : friendId;
		}

		/// <summary>
		/// プロフィール更新APIに送る内容 (項目名は ProfileUpdateResponse のエラー項目と同じ)
		/// </summary>
		public static string CreateUpdateJson(string name, string biography, string visit, string come)
		{
			// The JSON keys differ from the field names: visit is sent as visitingMessage and come
			// as hostingMessage.
			return JsonFx.Json.JsonWriter.Serialize(new System.Collections.Generic.Dictionary<string, string> {
				{ "name", name },
				{ "biography", biography },
				{ "visitingMessage", visit },
				{ "hostingMessage", come },
			});
		}

		public void SetData(string name, string biography, string visit, string come)
		{
			this.name = name;
			this.biography = biography;
			this.visit = visit;
			this.come = come;
		}

		/// <summary>
		/// 表示用の好感度レベル(週間いいね数が基準を超えていれば上のレベル)
		/// </summary>
		public LikeLevelModel GetCurrendLikeLevelModelForDisplay()
		{
			var master = ApplicationMonoBehaviour<ServerMasterManager>.Instance;
			LikeLevelModel model = master.GetLikeLevelById(likeLevelId);
			// A null lookup, or a weekly count above the stored level's threshold, picks the level
			// by count instead. For example, likeCount 10 with weeklyLikeCount 12 returns
			// GetLikeLevelByCount(12).
			if (model == null || model.likeCount < weeklyLikeCount)
			{
				return master.GetLikeLevelByCount(weeklyLikeCount);
			}
			return model;
		}
	}
}
