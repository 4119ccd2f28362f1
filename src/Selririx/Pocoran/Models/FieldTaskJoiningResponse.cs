/*
 * Response types for joining a field task. The result's status string is matched against fixed
 * values, and its body carries the expiry time and the spent commodities, alongside the
 * requirement and the updated user caches.
 */
namespace Selririx.Pocoran.Models
{
    public class FieldTaskJoiningResponse
    {
        /// <summary>
        /// 参加結果だけからは失敗パターンがわからないので、最後発行したcancellationTokenをもとにAPIで取る
        /// </summary>
        public FieldTaskJoiningResult result;
        public Requirement requirement;
        public UserCache[] updatedUserCaches;
    }

    public class FieldTaskJoiningResult
    {
        public string status;
        public FieldTaskJoiningInfo body;

        public bool IsJoiningSuccess
        {
            get
            {
                // The comparison is exact and case-sensitive; a null or unknown status makes all
                // three flags false.
                return status == "success";
            }
        }

        public bool IsTaskNotEmpty
        {
            get
            {
                return status == "task_not_empty";
            }
        }

        // 既に終了直後に起動しているタスクに参加した場合
        public bool IsAlreadyFinish
        {
            get
            {
                return status == "already_finish";
            }
        }
    }

    public class FieldTaskJoiningInfo
    {
        public System.DateTime expiredAt;
        public OwnedCommodity[] spentCommodities;
    }
}
