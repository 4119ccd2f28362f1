/*
 * Holds one activity-history entry: the other user's profile and thumbnails, the activity, and two
 * follow-status strings. The relationship properties are derived from those strings by exact,
 * case-sensitive comparison.
 */
namespace Selririx.Pocoran.Model
{
    using Selririx.Pocoran.Dao;
    using Selririx.Pocoran.Models;

    public class ActivityHistory
    {
        public UserProfile profile;
        public string followerStatus;
        public string followeeStatus;
        public UserAvatarTexture thumb;
        public UserAvatarTexture maskedThumb;

        public Activity activity;

        public bool IsFriend
        {
            get
            {
                // Either field being "approved" is enough, so a one-sided approval already counts
                // as a friend.
                return this.followerStatus == "approved"
                    || this.followeeStatus == "approved";
            }
        }
        public bool IsRecieved
        {
            get
            {
                // Reads only followerStatus, while IsRequesting reads followeeStatus, so both can
                // be true at once.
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
