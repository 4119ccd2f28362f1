/*
 * An album entry as returned by the server, stored as a SQLite record keyed by album id. The like
 * and lock states arrive as strings and become enums only when requested. The contest entry is
 * marked Ignore, so it is not stored.
 */
namespace Selririx.Pocoran.Model
{
  using System;
  using Selririx.Pocoran.Dao;
  using Selririx.Pocoran.Utils;
  using SQLite4Unity3d;

  [Serializable]
  public class OutfitAlbumResponse : RecordBase
  {
    [Serializable]
    public class ContestEntry
    {
      public long outfitAlbumId;
      public long contestId;
      public long contestRoundId;
      /// <summary>
      /// Null when the server sends no value; CoordinateModel turns null into 0.
      /// </summary>
      public long? rank;
      public long? score;
    }
    public enum LikeStatus
    {
      None,
      Liked,
    }
    public enum AlbumStatus
    {
      Unlocked,
      Locked,
    }

    [PrimaryKey]
    public long outfitAlbumId;

    public string url;
    public string title;

    public DateTime changedAt;
    public long totalLikeCount;
    public string outfitAlbumStatus;
    public string outfitLikeStatus;
    public long commentCount;
    public bool isNewComment;
    public DateTime lastCommentedAt;
    [Ignore]
    public ContestEntry contestEntry;

    public LikeStatus GetLikeStatus()
    {
      try
      {
        // Parses case-insensitively, so "liked" and "LIKED" both match; a null or unknown string
        // throws, and the catch returns Liked.
        return (LikeStatus)Enum.Parse(typeof(LikeStatus), this.outfitLikeStatus, true);
      }
      catch (Exception)
      {
        return LikeStatus.Liked;
      }
    }

    public AlbumStatus GetAlbumStatus()
    {
      try
      {
        // Same parsing rule; a null or unknown string yields Locked.
        return (AlbumStatus)Enum.Parse(typeof(AlbumStatus), this.outfitAlbumStatus, true);
      }
      catch (Exception)
      {
        return AlbumStatus.Locked;
      }
    }
  }
}
