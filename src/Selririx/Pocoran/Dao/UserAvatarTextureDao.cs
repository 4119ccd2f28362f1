/*
 * Loads avatar texture metadata for the signed-in user or for another user. Self loads, by
 * callback or observable, pass each response through CheckAndInvalidateCache, which compares kind
 * and hash with the textures held by UserDataManager. On a mismatch it marks the new textures for
 * saving, stores them, and clears and re-initialises UserAvatarTextureManager. Otherwise it only
 * initialises the manager if loading is not yet complete. Loads for other users skip that cache
 * step.
 */
using System;
using System.Collections.Generic;

using Selririx.Pocoran.Common;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;

using Selririx.Framework;
using Selririx.Pocoran.Manager;
using UniLinq;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran
{
    namespace Dao
    {
        /// <summary>
        /// UserAvatarTextureの取得に使用するDao
        /// </summary>
        public class UserAvatarTextureDao : DaoBase<UserAvatarTexture[]>
        {
            protected override string ApiEndpointUrl
            {
                get
                {
                    return "/api/users/@me/avatar/texture";
                }
            }

            public override bool IsDummy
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

            private void CheckAndInvalidateCache(UserAvatarTexture[] newTextures)
            {
                // A null response leaves both the stored list and the manager untouched.
                if (newTextures == null)
                {
                    return;
                }

                Debug.LogWarning("CheckAndInvalidateCache");

                var currentTextures = UserDataManager.Instance.GetUserTexture();
                var textures = newTextures.ToList();

                //キャッシュされたものと、APIから取得したものが違っていた場合は、古いスプライトは削除されていて、存在しない
                bool isOld = currentTextures.Count != textures.Count;
                // A count mismatch already marks the cache stale. Otherwise, for each cached
                // texture, the first new texture with the same kind decides, and a different hash
                // marks it stale. A cached kind with no match does not. Example: cached {a:h1,
                // b:h2} against new {a:h1, b:h3} is stale at b.
                if (!isOld)
                {
                    foreach (var texture in currentTextures)
                    {
                        foreach (var newTexture in textures)
                        {
                            if (texture.kind == newTexture.kind)
                            {
                                isOld = texture.hash != newTexture.hash;
                                break;
                            }
                        }
                        if (isOld)
                        {
                            break;
                        }
                    }
                }

                if (!isOld)
                {
                    //キャッシュヒットの場合は最新をダウンロードが終わったタイミングで初期化のみ行う
                    if (!UserAvatarTextureManager.Instance.IsLoadComplete())
                    {
                        // Init runs here only when the manager has not finished loading, so a
                        // cache hit does not reset a manager that is already loaded.
                        UserAvatarTextureManager.Instance.Init(UserDataManager.Instance.GetProfile().userAccountId, textures);
                    }
                    Debug.LogWarning("CacheClear cache hit!!");

                    return;
                }

                foreach (var texture in textures)
                {
                    // Every new texture is flagged for saving before the list is stored in
                    // UserDataManager.
                    texture.SetSave(true);
                }

                UserDataManager.Instance.SetUserTexture(textures);

                //差分がでたので、名前前後のフレームの画像を削除
                UserAvatarTextureManager.Instance.Clear();
                // The manager is cleared and then re-initialised with the current profile's
                // account id and the new list.
                UserAvatarTextureManager.Instance.Init(UserDataManager.Instance.GetProfile().userAccountId, textures);
            }

            public void LoadSelf(bool isSyncCompressed, Action<UserAvatarTexture[]> onNext, Action<Exception> onError)
            {
                Debug.LogWarning("UserAvatar Load Self");
                string url = GlobalSettings.ApiEndPointUrl + ApiEndpointUrl;
                if(isSyncCompressed)
                {
                    // Starts the query with '?', as the endpoint path has no query of its own.
                    url += "?isSyncCompressed=1";
                }
                Download(url,
                    textures =>
                    {
                        // The cache check runs before onNext, so the caller sees the stored
                        // textures already updated.
                        CheckAndInvalidateCache(textures);

                        if (onNext != null)
                        {
                            onNext(textures);
                        }
                    },
                    onError
                );
            }

            public IObservable<UserAvatarTexture[]> CheckCompressFinishedAsObservable(bool isSyncCompressed) {
                string url = GetUrl();
                if(isSyncCompressed)
                {
                    url += "?isSyncCompressed=1";
                }
                // Bypasses DaoBase, subscribes at most twice in all through Retry(2), and parses
                // with JsonUtility; the cache check runs inside the Select for each successful
                // response.
                return Util.ApiUtil.GetWWW(url).Retry(2).Select(response =>
                    {
                        var userAvatarTextureArray = JsonUtility.FromJson<Envelope<UserAvatarTexture[]>>(response.text).entry;
                        CheckAndInvalidateCache(userAvatarTextureArray);

                        return userAvatarTextureArray;
                    });
            }

            public void LoadOther(long userId, Action<UserAvatarTexture[]> onNext, Action<Exception> onError)
            {
                // Replaces @me in the URL with the given id, so 99 gives
                // /api/users/99/avatar/texture; this path does no cache check.
                var url = GetUrl().Replace("@me", userId.ToString());
                Download(url, new Dictionary<string, string>(), onNext, onError);
            }
        }
    }
}
