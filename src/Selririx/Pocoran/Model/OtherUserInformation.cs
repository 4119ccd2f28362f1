using System;

using SQLite4Unity3d;

using Selririx.Framework;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Model {
	/// <summary>
	/// 他ユーザーのデータ
	/// </summary>
	[Serializable]
	public class OtherUserInformation : RecordBase {
		/// <summary>
		/// フレンドのプロフィール.
		/// </summary>
		[Ignore]
		public UserProfileForFriendSqlite userProfile;
		/// <summary>
		/// フレンドが選択したアウトフィットアルバムのID.
		/// </summary>
		public long outfitAlbumId ;
		/// <summary>
		/// <c>true</c> すれ違いリストでのみ使用.
		/// <c>false</c> すれ違いでの交流を終えた場合.
		/// </summary>
		public bool isNew;
		/// <summary>
		/// 訪問済みフラグ.
		/// </summary>
		public bool isVisited;
		/// <summary>
		/// あいさつ済みフラグ.
		/// </summary>
		public bool isGreeted;
		/// <summary>
		/// きねんしゃしん を渡したかを記憶.
		/// </summary>
		public bool isDonated;
		/// <summary>
		/// 庭に水まきしたかを記憶.
		/// </summary>
		public bool isWatered;
		/// <summary>
		/// 相手から申請しているときは pending、フレンドならば approved か blocked.
		/// </summary>
		public string followerStatus;
		/// <summary>
		/// すれ違いや検索でフレンドに申請したときは pending、フレンドならば approved か blocked.
		/// </summary>
		public string followeeStatus;
		/// <summary>
		/// コーデのいいね数.
		/// </summary>
		public int outfitLikeCount;
		/// <summary>
		/// コーデのいいね状態.
		/// </summary>
		public string outfitLikeStatus;
		public DateTime relatedAt;
		/// <summary>
		/// Ignore keeps these object fields out of the SQLite table, so they are not persisted with
		/// the record and must be filled again after loading.
		/// </summary>
		[Ignore]
		public UserOutfit outfit;
		[Ignore]
		public PhotonRoom photonRoom;
		[Ignore]
		public UserAvatarTextureOtherUserInformation userAvatarImage;
		/// <summary>
		/// 週間のいいね数.
		/// </summary>
		public long weeklyLikeCount;
		/// <summary>
		/// GetCurrentLikeLevel looks this up first. An id with no master entry makes it fall back
		/// to a lookup by weeklyLikeCount.
		/// </summary>
		public long likeLevelId;
		public long bestLikeLevelId;

		/// <summary>
		/// いいね済みかどうか
		/// </summary>
		public bool IsLiked { get { return outfitLikeStatus == LikeStatus.liked.ToString(); } }
		/// <summary>
		/// These compare against the enum member name, so a status string with different casing
		/// matches none of the three.
		/// </summary>
		public bool IsNonLiked { get { return outfitLikeStatus == LikeStatus.none.ToString(); } }
		public bool IsNoCoordeHistroy { get { return outfitLikeStatus == LikeStatus.undefined.ToString(); } }

		/// <summary>
		/// フレンド判定
		/// </summary>
		/// <value>どちらかが approved なら true</value>
		public bool IsFriend {
			get {
				// Friendship holds if either direction is approved. A null status simply fails the
				// comparison.
				return followerStatus == "approved" || followeeStatus == "approved";
			}
		}
		/// <summary>
		/// 申請を受け取っているか判定
		/// </summary>
		/// <value><c>true</c> if is recieved; otherwise, <c>false</c>.</value>
		public bool IsRecieved {
			get {
				return followerStatus == "pending";
			}
		}
		/// <summary>
		/// 申請を送っているか判定
		/// </summary>
		/// <value><c>true</c> if is requesting; otherwise, <c>false</c>.</value>
		public bool IsRequesting {
			get {
				return followeeStatus == "pending";
			}
		}
		/// <summary>
		/// ブロックしているかの判定
		/// </summary>
		/// <value><c>true</c> if is blocking; otherwise, <c>false</c>.</value>
		public bool IsBlocking {
			get {
				// Blocking in either direction counts, unlike the pending checks, which each look
				// at only one side.
				return followeeStatus == "blocked" || followerStatus == "blocked";
			}
		}

		/// <summary>
		/// あるユーザーをいいねした状態に変更
		/// </summary>
		public void SetStatusLiked() {
			// Stores the enum name as text, matching the comparisons in IsLiked and IsNonLiked.
			outfitLikeStatus = LikeStatus.liked.ToString();
		}
		/// <summary>
		/// あるユーザーをいいねしていない状態に変更
		/// </summary>
		public void RestoreStatusLiked() {
			outfitLikeStatus = LikeStatus.none.ToString();
		}
		/// <summary>
		/// いいね数を1増やす
		/// </summary>
		public void CountUpLikeCount() {
			outfitLikeCount++;
			weeklyLikeCount++;
		}
		/// <summary>
		/// いいね数を1減らす
		/// </summary>
		public void CountDownLikeCount() {
			// outfitLikeCount is decremented without a check. weeklyLikeCount is held at zero or
			// above.
			outfitLikeCount--;
			if (weeklyLikeCount != 0) {
				weeklyLikeCount--;
			}
		}
		/// <summary>
		/// 現在のいいね数を元に
		/// 相手の好感度レベルを取得する。
		/// </summary>
		public LikeLevelModel GetCurrentLikeLevel() {
			LikeLevelModel preLevelModel = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetLikeLevelById(likeLevelId);
			// The stored level is only ever raised here, never lowered. For example, if the stored
			// level needs 10 likes, a weekly count of 12 triggers a lookup by count, while a
			// weekly count of 8 keeps the stored level.
			if (preLevelModel == null || preLevelModel.likeCount < weeklyLikeCount) {
				// レベルが存在しない、もしくは基準以上のレベルであれば更新
				return ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetLikeLevelByCount(weeklyLikeCount);
			}
			return preLevelModel;
		}
	}
}
