/*
 * One page of user search results. Each result has an account id, two follow-status strings, and
 * profile and thumbnail data marked Ignore. The status properties compare exact strings:
 * "approved" in either field means friends, and "pending" marks a received or a sent request.
 */
namespace Selririx.Pocoran.Model
{
  using System;
  using Selririx.Pocoran.Manager;
  using Selririx.Pocoran.Managers;
  using Selririx.Pocoran.Models;
  using Selririx.Pocoran.Utils;
  using SQLite4Unity3d;
  using UnityEngine;

  [Serializable]
  public class UserSearchResponse : RecordBase
  {
    public int total;
    public int page;
    public UserSearchResult[] userSearchResult;
  }

  [Serializable]
  public class UserSearchResult : RecordBase
  {
    [PrimaryKey]
    public long userAccountId;

    public string followerStatus;
    public string followeeStatus;

    [Ignore]
    public UserProfileForFriendRecommendSqlite userProfile;
    [Ignore]
    public UserAvatarTextureSqliteForThumb thumb;
    [Ignore]
    public UserAvatarTextureSqliteForMaskedThumb maskedThumb;

    public bool IsFriend
    {
      get
      {
        return this.followerStatus == "approved"
          || this.followeeStatus == "approved";
      }
    }
    public bool IsRecieved
    {
      get
      {
        // Reads only followerStatus, while IsRequesting reads followeeStatus, so both can be true
        // together.
        return this.followerStatus == "pending";
      }
    }
    public bool IsRequesting
    {
      get
      {
        return this.followeeStatus == "pending";
      }
    }
  }
}
