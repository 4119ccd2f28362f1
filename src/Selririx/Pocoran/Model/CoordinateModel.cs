/*
 * Builds the view data for one outfit-album image from an OutfitAlbumResponse and sorts these
 * models with CoordinateAlbumModelComparer. The lock and like flags come from the response's
 * parsed status strings. The contest entry is resolved against the master contest list and is
 * attached only when both the contest id and the round id are found there.
 */
using System;
using System.Collections.Generic;

namespace Selririx.Pocoran.Model
{
  using Selririx.Pocoran.Model.Coordinate;
  using Selririx.Pocoran.Managers;

  public class CoordinateModel : System.ICloneable
  {
    public long id;
    public string title;
    public string thumbnailUrl;
    public DateTime changedAt;
    public long likeCount;
    public bool isLocked;
    public bool isLiked;
    public long commentCount;
    public bool isNewComment;
    public DateTime lastCommentedAt;
    public CoordinateContestModel contestEntryModel;

    public CoordinateModel()
    {
    }
    /// <summary>
    /// API 叩いたレスポンスからコストラクト
    /// </summary>
    public CoordinateModel(OutfitAlbumResponse response)
    {
      id = response.outfitAlbumId;
      title = response.title;
      thumbnailUrl = response.url;
      changedAt = response.changedAt;
      likeCount = response.totalLikeCount;
      isLocked = response.GetAlbumStatus() == OutfitAlbumResponse.AlbumStatus.Locked;
      isLiked = response.GetLikeStatus() == OutfitAlbumResponse.LikeStatus.Liked;
      commentCount = response.commentCount;
      isNewComment = response.isNewComment;
      lastCommentedAt = response.lastCommentedAt;

      if (response.contestEntry != null)
      {
        var entry = response.contestEntry;
        // Searches ServerMasterManager's master contests; if the contest or its round is missing,
        // contestEntryModel stays null and the contest properties below return false.
        var contest = ServerMasterManager.Instance.GetContest().Find
          (a => a.contestId == entry.contestId);
        if (contest != null)
        {
          foreach (var round in contest.contestRound)
          {
            if (round.contestRoundId == entry.contestRoundId)
            {
              this.contestEntryModel = new CoordinateContestModel
                (contest, round, entry.rank.GetValueOrDefault(), entry.score.GetValueOrDefault());
              break;
            }
          }
        }
      }
    }

    /// <summary>
    /// やっつけで作ったコンストラクタ。今あるコードにそのまま当てはめるためだけ。
    /// public CustomProfileのうち、コーデ画像一覧で使うプロパティのみ設定する。
    /// </summary>
    public CoordinateModel(string url, DateTime date, int like, bool clip, bool liked)
    {
      // Only these five fields are set; id, title, the comment fields and contestEntryModel keep
      // their defaults, and the clip argument is stored as isLocked.
      thumbnailUrl = url;
      changedAt = date;
      likeCount = like;
      isLocked = clip;
      isLiked = liked;
    }
    public virtual object Clone()
    {
      // MemberwiseClone is shallow, so the clone and the original share the same contestEntryModel
      // instance.
      return (CoordinateModel)MemberwiseClone();
    }

    /// <summary>
    /// コンテスト評価を表示できる場合に true
    /// </summary>
    public bool HasActiveContestEntry
    {
      get
      {
        return this.contestEntryModel != null && this.contestEntryModel.IsActive == true;
      }
    }

    /// <summary>
    /// コンテストエントリーできる場合に true
    /// </summary>
    public bool CanEntryActiveContest
    {
      get
      {
        return true;
      }
    }

    public bool IsOnEntry
    {
      get
      {
        // True during any active phase before Result.
        return this.contestEntryModel != null
          && this.contestEntryModel.IsActive == true
          && this.contestEntryModel.Phase != ContestPhase.Result;
      }
    }
  }

  public class CoordinateAlbumModelComparer : IComparer<CoordinateModel>
  {
    public enum SortType
    {
      Date,
      Like,
      NewAndLastCommentDate
    }

    private SortType sortType;

    public CoordinateAlbumModelComparer(SortType sortType)
    {
      this.sortType = sortType;
    }

    /// <summary>
    /// Sorts in descending order of the chosen key and breaks ties by putting the larger id first.
    /// </summary>
    public int Compare(CoordinateModel a, CoordinateModel b)
    {
      //sortTypeによってはIDがソート順になるかどうかはserver次第
      long result = 0;
      switch (this.sortType)
      {
        case SortType.Date:
          result = a.changedAt.CompareTo(b.changedAt);
          break;
        case SortType.Like:
          // Raw difference, negated when returned so higher counts come first: 5 against 3 gives
          // 2, and Compare returns -2.
          result = a.likeCount - b.likeCount;
          break;
        case SortType.NewAndLastCommentDate:
          // A model with an unread new comment sorts before one without, whatever the dates; when
          // both or neither have one, the newer lastCommentedAt comes first.
          if (a.isNewComment && !b.isNewComment) return -1;
          if (!a.isNewComment && b.isNewComment) return 1;
          result = a.lastCommentedAt.CompareTo(b.lastCommentedAt);
          break;
      }

      // 降順：同じだったらIDが大きい方が上
      return (int)(0L == result ? b.id - a.id : -result);
    }
  }
}
