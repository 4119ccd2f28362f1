/*
 * Tracks avatar texture descriptors for three groups: the signed-in user (set by Init), other
 * users (the others map plus one remembered last fetch), and outfit album ids. A load resolves the
 * list for a user, finds the entry by key and avatarId, and fetches other users' lists through the
 * DAO when they are missing. It then fills a ManekinTextureCacheData, the self cache by avatar id
 * or the guest cache by url. Bytes are downloaded only when that cache is unloaded or its url has
 * changed.
 */
using System;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Utils;
using UniLinq;
using UnityEngine;
using Selririx.Pocoran;
namespace Selririx.Pocoran.Manager
{
	public class UserAvatarTextureManager : Selririx.Framework.ApplicationMonoBehaviour<UserAvatarTextureManager>
	{
		/// <summary>
		/// -1 means no Init yet. IsLoadComplete treats any id of 0 or less as not loaded.
		/// </summary>
		long userId = -1;

		List<UserAvatarTexture> ownedTextures;
		Dictionary<long,List<UserAvatarTexture>> others = new Dictionary<long,List<UserAvatarTexture>> ();
		/// <summary>
		/// Remembers the last other user fetched in Load. ClearOthers leaves this intact, so
		/// GetList can still return it afterwards; Remove of that user id resets it.
		/// </summary>
		List<UserAvatarTexture> prevAvatarTexture;
		long prevUserId;

		// アルバムアウトフィット用テクスチャーデータ:以下のスコープでのみ有効な情報なのでクリアしてはならないので
		// ユーザーIDではなく、アウトフィットのユニークなIDでキャッシュを管理する
		Dictionary<long,List<UserAvatarTexture>> outfitAlbumUserTextures = new Dictionary<long,List<UserAvatarTexture>>();
	
		public long UserId {
			get {
				return userId;
			}
		}

		public List<UserAvatarTexture> OwnedTextures {
			get {
				return ownedTextures;
			}
		}

		public void Init (long user_id, List<UserAvatarTexture> ownedTextures)
		{
			this.userId = user_id;
			this.ownedTextures = ownedTextures;

			// Init needs a non-empty list. The first entry's avatarId becomes the self avatar id
			// in the texture cache.
			ManekinTextureCache.Instance.SetSelfAvatarId (ownedTextures[0].avatarId);
		}

		void DebugCopySubAvatar ()
		{
			// Clones the "avatarCompressed" entry under debugSubAvatarId with saving off, unless
			// an entry with that id already exists.
			var tex = ownedTextures.Find (dt => dt.GetKey () == "avatarCompressed");
			if (tex != null) {
				
				long id = UserDataManager.Instance.debugSubAvatarId;
				if (ownedTextures.Find (dt => dt.avatarId == id) == null) {

					var debug = new UserAvatarTexture ();
					debug.avatarId = id;
					debug.kind = tex.kind;
					debug.url = tex.url;
					debug.hash = tex.hash;
					debug.SetSave (false);

					ownedTextures.Add (debug);
				}
			}
		}

		public bool IsLoadComplete ()
		{
			return UserId > 0;
		}

		public void Clear ()
		{
			userId = -1;
			ownedTextures = null;
			ClearOthers ();
		}

		/// <summary>
		/// アルバムアウトフィットのテクスチャーデータ追加
		/// </summary>
		/// <param name="outfitAlbumId">Outfit album identifier.</param>
		/// <param name="avatarTextureList">Avatar texture list.</param>
		public void AddOutfitAlbumAvatarTexture(long outfitAlbumId, List<UserAvatarTexture> avatarTextureList){
			// The first list registered for an album id wins, and later adds for the same id are
			// ignored.
			if (!outfitAlbumUserTextures.ContainsKey (outfitAlbumId)) {
				outfitAlbumUserTextures.Add (outfitAlbumId, avatarTextureList);
			}
		}
	
		public void Get (long user_id, Action<List<UserAvatarTexture>> onComplete, Action<Exception> onError)
		{
			List<UserAvatarTexture> values = GetList (user_id);

			// A cached list is handed to onComplete synchronously. Otherwise the DAO result is
			// stored in others first and then passed on.
			if (values == null) {
				var dao = new UserAvatarTextureDao ();

				dao.LoadOther (user_id, datas => {

					others [user_id] = datas.ToList ();

					if (onComplete != null) {
						onComplete (others [user_id]);
					}

				}, onError);
			} else {

				if (values != null && onComplete != null) {
					onComplete (values);
				}
			}
		}

		List<UserAvatarTexture> GetList(long user_id){
			List<UserAvatarTexture> values = null;
			// Lookup order is own user, then others, then the remembered last fetch.
			if (user_id == UserId){
				values = ownedTextures;
			} else if(others.ContainsKey (user_id)){
				values = others [user_id];
			} else if(prevUserId == user_id && prevAvatarTexture != null){
				values = prevAvatarTexture;
			}
			return values;
		}

		public UserAvatarTexture Load (long user_id, long avatarId, string key, Action<ManekinTextureCacheData> onComplete, Action<Exception> onError)
		{
			UserAvatarTexture avatar_tex = null;
			List<UserAvatarTexture> values = GetList (user_id);

			if (values != null) {

				avatar_tex = values.Find (dt => dt.GetKey () == key && dt.avatarId == avatarId);
			}

			if (avatar_tex != null) {

				LoadTexture (avatar_tex, user_id, key, onComplete, onError);

			} else {

				// A miss for the own user id starts no request and calls neither callback. Another
				// user's list is fetched, cached, remembered as the last fetch, then searched
				// again.
				if (user_id != UserId) {
				
					var dao = new UserAvatarTextureDao ();

					dao.LoadOther (user_id, datas_ => {

						others [user_id] = datas_.ToList ();
						prevAvatarTexture = others[user_id];
						prevUserId = user_id;

						var tex = others [user_id].Find (dt =>{
							return dt.GetKey () == key && dt.avatarId == avatarId;
						});

						LoadTexture (tex, user_id, key, onComplete, onError);

					}, onError);
				}
			}

			// This returns null whenever the entry had to be fetched asynchronously.
			return avatar_tex;
		}

		void LoadTexture(UserAvatarTexture avatarTex, long user_id, string key, Action<ManekinTextureCacheData> onComplete, Action<Exception> onError){
			if (avatarTex != null) {

				// Only the "avatar" key selects the 32 cache variant for the own user.
				var cache = GetCacheData (user_id, avatarTex.avatarId, key, avatarTex.url, key == "avatar");

				if (cache == null) {

					onComplete (null);

				} else {
				
					// Bytes are reloaded when the cache is unloaded or points at another url. With
					// the same url and already loaded, only skipCount rises and the cache is
					// returned at once.
					if (!cache.loaded || cache.url != avatarTex.url) {
						avatarTex.Load (bin => {

							// url, key and loaded are recorded only after the image has been
							// written into the cache texture.
							if (LoadTextureImage (cache, avatarTex, bin, onComplete)) {
								cache.url = avatarTex.url;
								cache.key = key;
								cache.loaded = true;
							}
						}, onError);

					} else {
						cache.skipCount++;
						onComplete (cache);
					}
				}
			}
		}

		bool LoadTextureImage (ManekinTextureCacheData cache, UserAvatarTexture avatar_tex, byte[] binary, Action<ManekinTextureCacheData> onComplete)
		{
			if (cache != null) {
				LoadImage(cache.tex, binary, avatar_tex.GetKey ());

				if (onComplete != null) {
					onComplete (cache);
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// </summary>
		/// <returns>The cache data.</returns>
		/// <param name="user_id">User identifier.</param>
		/// <param name="key">Key.</param>
		public ManekinTextureCacheData GetCacheData (long user_id, long avatar_id, string key, string url, bool use_32 = true)
		{
			ManekinTextureCacheData cache = null;
			// The own user's caches are keyed by avatar id, while guest caches are keyed by url,
			// so guests with the same url share one cache.
			if (user_id == UserId) {
				cache = ManekinTextureCache.Instance.GetSelf(avatar_id, use_32);

			} else {
				cache = ManekinTextureCache.Instance.GetGuest (url);
			}

			return cache;
		}

		public void GetCacheTexture32 (long avatarId, Action<ManekinTextureCacheData> onComplete)
		{
			// The 32 cache is created and filled once; later calls return it directly. The
			// avatarId is used only when the cache is first created.
			var cache = ManekinTextureCache.Instance.GetCache32 (false);
			if (cache == null) {

				string key = "avatar";
				cache = ManekinTextureCache.Instance.CreateCache32 (false);

				var avatarTex = ownedTextures.Find (dt => dt.GetKey () == key && dt.avatarId == avatarId);

				avatarTex.Load(bin => {
					
					cache.key = key;
					cache.url = avatarTex.url;

					LoadImage(cache.tex, bin, key);
					
					if (onComplete != null) {
						onComplete (cache);
					}
					
				}, error => {
					Debug.LogError ("GetCacheTexture32() UserAvatarTexture Load error");
				});
			} else if (onComplete != null) {
				onComplete (cache);
			}
		}

		/// <summary>
		/// </summary>
		/// <param name="tex">Tex.</param>
		/// <param name="binary">Binary.</param>
		/// <param name="key">Key.</param>
		public static void LoadImage (Texture2D tex, byte[] binary, string key = null)
		{
			// The "avatar" key holds an encoded image, which Texture2D.LoadImage decodes. Other
			// keys hold raw pixel data, which must match the texture's format and size.
			// Apply(false) uploads the pixels without updating mipmaps.
			if (key == "avatar") {
				tex.LoadImage (binary);
			} else {
				tex.LoadRawTextureData (binary);
			}
			tex.Apply (false);
		}



        //アバター表示最適化 ここから-------------------------------------------->
        public void Put(long userAccountId, UserAvatarTexture texture)
        {
            if (others.ContainsKey(userAccountId))
            {
                var list = others[userAccountId];

                var latest = list.Find(a => a.GetKey() == texture.GetKey() && a.avatarId == texture.avatarId);

                // The existing entry is replaced when there is none, when it is not loaded, when
                // the new one is loaded, or when the hashes differ. For example, an existing
                // loaded entry with hash h is kept when an unloaded texture with hash h arrives.
                if (latest == null || !latest.IsLoadComplete || texture.IsLoadComplete || latest.hash != texture.hash)
                {
                    if (latest != null)
                    {
                        list.Remove(latest);
                    }
                    list.Add(texture);
                }
            }
            else
            {
                var newList = new List<UserAvatarTexture>();
                newList.Add(texture);
                others[userAccountId] = newList;
            }
        }

		/// <summary>
		/// アルバムアウトフィットテクスチャーデータ読み込み
		/// ローカル(オブジェクトデータから)読み込みのみ
		/// サーバー読み込みは無しの前提となるためデータが無い場合はエラー
		///  </summary>
		/// <param name="outfitAlbumId">Outfit album identifier.</param>
		/// <param name="key">Key.</param>
		/// <param name="onComplete">On complete.</param>
		/// <param name="onError">On error.</param>
		public void LoadFromOutfitAlbumTexture (long outfitAlbumId, string key, Action<ManekinTextureCacheData> onComplete, Action<Exception> onError)
		{
			UserAvatarTexture avatar_tex = null;
			if(outfitAlbumUserTextures.ContainsKey(outfitAlbumId)){
				avatar_tex = outfitAlbumUserTextures[outfitAlbumId].Find (dt => dt.GetKey () == key);
			}

			// Passing 0 as the user id takes the guest cache path, keyed by url, whenever the own
			// user id is not 0. A missing album entry makes LoadTexture do nothing.
			LoadTexture (avatar_tex, 0, key, onComplete, onError); 
		}

		/// <summary>
		/// </summary>
		/// <param name="onComplete">On complete.</param>
		/// <param name="onError">On error.</param>
		public void ReloadSelfTexture (Action<ManekinTextureCacheData> onComplete, Action<Exception> onError)
		{
			// Without a 32 cache, this reloads "avatarCompressed" for the self avatar id. That key
			// is not "avatar", so GetCacheData is asked for the non-32 self cache.
			if (!ManekinTextureCache.Instance.HasCache32 ()) {
				string key = "avatarCompressed";
				UserAvatarTexture avatar_tex = ownedTextures.Find (dt => dt.GetKey () == key && dt.avatarId == ManekinTextureCache.Instance.SelfAvatarId);

				LoadTexture (avatar_tex, userId, key, cache => {
					onComplete (cache);
				}, onError); 

			} else {
				onComplete (ManekinTextureCache.Instance.GetCache32 (false));
			}
		}

		

		public void ClearOthers ()
		{
			// Album textures are cleared along with other users, but the remembered last fetch is
			// kept.
			others.Clear ();
			outfitAlbumUserTextures.Clear ();
		}

		/// <summary>
		/// </summary>
		/// <param name="user_id">User identifier.</param>
		public bool Remove (long user_id)
		{
			// Also forgets the last fetch when it belongs to this user. The result reports only
			// whether others held the id.
			if (user_id == prevUserId) {
				prevAvatarTexture = null;
				prevUserId = 0;
			}
			return others.Remove (user_id);
		}
            
    }
}
