/*
 * Holds an access token's type, lifetime and value. One constructor copies these three fields from
 * a `GetAccessTokenResponse`. `SetStartTime` stores the real time since startup in `second`, and
 * `Alive` returns true in every case.
 */
namespace Selririx.Pocoran.Model {
	using UnityEngine;

	using Selririx.Pocoran.Managers;

	/// <summary>
	/// リフリフ済みアクセストークン
	/// </summary>
	[System.Serializable]
	public class RefreshAccessTokenResponse {
		/// <summary>
		/// トークンのタイプ
		/// </summary>
		public string token_type;
		/// <summary>
		/// トークンの有効期限
		/// </summary>
		public long expires_in;
		/// <summary>
		/// アクセストークン
		/// </summary>
		public string access_token;

        private float second = 0;

		public RefreshAccessTokenResponse() {}

		public RefreshAccessTokenResponse(GetAccessTokenResponse newAccessToken)
		{
			token_type = newAccessToken.token_type;
			expires_in = newAccessToken.expires_in;
			access_token = newAccessToken.access_token;
		}

        public void SetStartTime()
        {
            // `realtimeSinceStartup` keeps running when Time.timeScale is changed.
            second = Time.realtimeSinceStartup;
        }

        public bool Alive()
        {
			return true;
        }
	}
}
