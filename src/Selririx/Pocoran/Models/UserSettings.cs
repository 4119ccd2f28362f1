/*
 * Persists login credentials and API tokens in PlayerPrefs under fixed keys, and every setter
 * calls Save right away. A user counts as registered only when the user ID key exists and the
 * login ID is non-empty. UpdateUserInfo writes new credentials and deletes both tokens.
 * ReceiveAccessToken stores a fresh token and drops any refreshed one. GetRefreshToken prefers the
 * refreshed token, then one built from the access token, then null.
 */
using JsonFx.Json;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Model;
using UnityEngine;

namespace Selririx.Pocoran.Models
{
	/// <summary>
	/// 端末に保存するユーザー設定(ログイン情報・トークン)
	/// </summary>
	public static class UserSettings
	{
		private const string KeyUserId = "user_id";
		private const string KeyLoginId = "user_login_id";
		private const string KeyPassword = "user_password";
		private const string KeyAccessToken = "user_access_token";
		private const string KeyRefreshToken = "user_refresh_token";
		private const string KeyDeviceToken = "user_device_token";

		/// <summary>
		/// ユーザー未登録(初回起動)か
		/// </summary>
		public static bool IsDummy()
		{
			// Both checks matter: a saved user ID with an empty login ID still reads as
			// unregistered.
			return !PlayerPrefs.HasKey(KeyUserId) || string.IsNullOrEmpty(GetLoginId());
		}

		public static bool CreatedUser()
		{
			return !IsDummy();
		}

		public static long GetId()
		{
			long id;
			// A missing key reads as "0" and text that does not parse yields 0, so 0 means no
			// usable ID.
			return long.TryParse(PlayerPrefs.GetString(KeyUserId, "0"), out id) ? id : 0;
		}

		public static string GetLoginId()
		{
			return PlayerPrefs.GetString(KeyLoginId, string.Empty);
		}

		public static string GetPassword()
		{
			return PlayerPrefs.GetString(KeyPassword, string.Empty);
		}

		/// <summary>
		/// ログイン情報を更新し、以前のトークンを破棄する
		/// </summary>
		public static void UpdateUserInfo(long userId, string loginId, string password)
		{
			PlayerPrefs.SetString(KeyUserId, userId.ToString());
			PlayerPrefs.SetString(KeyLoginId, loginId);
			PlayerPrefs.SetString(KeyPassword, password);
			// The stored tokens belong to the previous credentials, so they are removed in the
			// same save as the new values.
			PlayerPrefs.DeleteKey(KeyAccessToken);
			PlayerPrefs.DeleteKey(KeyRefreshToken);
			PlayerPrefs.Save();
		}

		public static string GetClientId()
		{
			return GlobalSettings.ApplicationName;
		}

		public static string GetClientSecret()
		{
			return GlobalSettings.ApiSignSecretKey;
		}

		public static GetAccessTokenResponse GetAccessToken()
		{
			string json = PlayerPrefs.GetString(KeyAccessToken, string.Empty);
			return string.IsNullOrEmpty(json) ? null : JsonReader.Deserialize<GetAccessTokenResponse>(json);
		}

		public static void ReceiveAccessToken(GetAccessTokenResponse token)
		{
			PlayerPrefs.SetString(KeyAccessToken, JsonWriter.Serialize(token));
			// Dropping the refreshed token makes GetRefreshToken fall back to this newer access
			// token rather than an older refresh.
			PlayerPrefs.DeleteKey(KeyRefreshToken);
			PlayerPrefs.Save();
		}

		/// <summary>
		/// 最新のアクセストークン(リフレッシュ済みならそちら)
		/// </summary>
		public static RefreshAccessTokenResponse GetRefreshToken()
		{
			string json = PlayerPrefs.GetString(KeyRefreshToken, string.Empty);
			if (!string.IsNullOrEmpty(json))
			{
				return JsonReader.Deserialize<RefreshAccessTokenResponse>(json);
			}
			// With no refreshed token, the access token is wrapped in the refresh type so callers
			// read one shape; it is null when neither is stored.
			GetAccessTokenResponse access = GetAccessToken();
			return access == null ? null : new RefreshAccessTokenResponse(access);
		}

		public static void ReceiveRefreshToken(RefreshAccessTokenResponse token)
		{
			PlayerPrefs.SetString(KeyRefreshToken, JsonWriter.Serialize(token));
			PlayerPrefs.Save();
		}

		public static string GetDeviceToken()
		{
			return PlayerPrefs.GetString(KeyDeviceToken, string.Empty);
		}

		public static void SetDeviceToken(string token)
		{
			PlayerPrefs.SetString(KeyDeviceToken, token);
			PlayerPrefs.Save();
		}
	}
}
