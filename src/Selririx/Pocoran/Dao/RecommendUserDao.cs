/*
 * Declares the authorised endpoint for recommended users, parsed as a UserSearchResult array, with
 * the retry popup off. Callers use DaoBase's own download API.
 */
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran
{
	namespace Dao
	{

		/// <summary>
		/// おすすめユーザのDAO
		/// </summary>
		public class RecommendUserDao : DaoBase<UserSearchResult[]>
		{
			protected override string ApiEndpointUrl
			{
				get
				{
					return "/api/users/@me/friends/recommend";
				}
			}

            protected override bool IsShowRetryPopup
            {
                get
                {
                    return false;
                }
            }

			public override bool ReqireAuthorization
			{
				get
				{
					return true;
				}
			}
		}
	}
}
