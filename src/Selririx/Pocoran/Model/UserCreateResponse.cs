/*
 * Serializable credentials of a newly created user: id, user name and password.
 */
namespace Selririx.Pocoran.Model
{
    /// <summary>
    /// 作ったユーザーのログイン情報(SNSログインで渡されるものと同じ項目)
    /// </summary>
    [System.Serializable]
    public class UserCreateResponse
    {
        public long userId;

        public string userName;

        public string password;
    }
}
