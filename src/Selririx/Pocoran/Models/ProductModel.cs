/*
 * Serializable data for other users' profiles, outfit album rankings, single albums, donations and
 * visits. Like state is kept as a string compared against LikeStatus member names, and the like
 * methods change status and total count locally. GetCurrentLikeLevel checks the stored like level
 * against the weekly count through the ServerMasterManager singleton.
 */
namespace Selririx.Pocoran.Models
{
    using System;
    using Selririx.Pocoran.Util;
    using Selririx.Pocoran.Utils;
    using Selririx.Pocoran.Model;
    using Selririx.Pocoran.Managers;
    using Selririx.Framework;
    using UnityEngine;
    using UnityEngine.SceneManagement;

    [Serializable]
    public class OtherUserSimpleProfile
    {
        public long userAccountId;
        public string name;
        public long level;
        public string friendId;
        public long friendCount;
        public long weeklyLikeCount;
        public long likeLevelId;
        public long bestLikeLevelId;

        /// <summary>
        /// Uses the level found by likeLevelId unless it is missing or its likeCount is below
        /// weeklyLikeCount, in which case it looks the level up by count. Example: a stored level
        /// with likeCount 10 and weeklyLikeCount 15 falls back to the count lookup.
        /// </summary>
        public LikeLevelModel GetCurrentLikeLevel ()
        {
            LikeLevelModel m = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetLikeLevelById(likeLevelId);
            if (m == null || m.likeCount < weeklyLikeCount) {
                return ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetLikeLevelByCount(weeklyLikeCount);
            }
            return m;
        }
    }

    [Serializable]
    public class OutfitAlbumRanking
    {
        public long outfitAlbumId;
        public long userAccountId;
        public string name;
        public string url;
        public string title;
        public long totalLikeCount;
        public string outfitLikeStatus;
        public long likeLevelId;
        public long weeklyLikeCount;

        public bool IsNonLiked()
        {
            return outfitLikeStatus == LikeStatus.none.ToString();
        }

        /// <summary>
        /// Acts only while the status is none, so repeated calls add one like in total.
        /// </summary>
        public void SetStatusLiked()
        {
            if (IsNonLiked())
            {
                outfitLikeStatus = LikeStatus.liked.ToString();
                ++totalLikeCount;
            }
        }
    }

    public class OutfitAlbumRankingInfo
    {
        public long total;
        public long page;
        public OutfitAlbumRanking[] result;
    }

    [Serializable]
    public class SpecifiedOutfitAlbum
    {
        public long outfitAlbumId;
        public string url;
        public UserOutfit outfit;
        public UserAvatarTexture compressedImage;
        public string title;
        public string outfitLikeStatus;
        public long totalLikeCount;
        /// <summary>
        /// Unlike OutfitAlbumRanking, status and totalLikeCount change through separate methods
        /// here, so setting or restoring the status leaves the count as it is.
        /// </summary>
        public bool IsNonLiked { get { return outfitLikeStatus == LikeStatus.none.ToString(); } }

        public void SetStatusLiked()
        {
            outfitLikeStatus = LikeStatus.liked.ToString(); 
        }

        public void RestoreStatusLiked()
        {
            outfitLikeStatus = LikeStatus.none.ToString();
        }

        public void CountUpLikeCount()
        {
            ++totalLikeCount;
        }

        public void CountDownLikeCount()
        {
            --totalLikeCount;
        }
    }

    [Serializable]
    public class UserDonation
    {
        public long donorId;
        public long doneeId;
        public DateTime donateAt;
        public long commodityItemId;
        public long quantity;
    }

    [Serializable]
    public class UserVisit : RecordBase
    {
        public long visitorId;
        public string visitorMessage;
        /// <summary>受け取り済みなら 1</summary>
        public int ReceiveFlg;
    }
}
