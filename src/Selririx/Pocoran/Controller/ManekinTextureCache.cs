/*
 * Keeps a persistent set of preallocated mannequin textures: a self entry in ETC2 format, an
 * on-demand RGBA32 self set, a guest pool matched by URL and tutorial entries matched by id. The
 * singleton is instantiated from a Resources prefab on first use and survives scene loads. Create
 * must run once to fill the self and guest lists before Get, GetSelf or GetGuest are used. Release
 * methods only clear an entry's keys so its texture can be reused, while Destroy methods free the
 * textures. Destroying the RGBA32 set also arms a wait, which CheckAvatarTextureWait clears by
 * reloading the user's avatar textures.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Selririx.Framework;
using UnityEngine.Assertions;
using UnityEngine.SceneManagement;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Dao;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// 相手用のマネキンに使用するテクスチャ情報
	/// </summary>
	[Serializable]
	public class ManekinTextureCacheData
	{
		/// テクスチャ
		public Texture2D tex;
		/// アバター情報（互換性）
		public string url;
		/// アバター情報
		public string key;
		/// 情報が更新されたか
		public bool loaded;

		/// <summary>
		/// Release処理でスキップした回数
		/// </summary>
		public int skipCount;

		/// ユーザーごと
		public int cacheId;

		/// <summary>
		/// Clears the identity fields but keeps the texture and cacheId, so the slot can take
		/// another key.
		/// </summary>
		public void Release()
		{
			this.url = null;
			this.key = null;
			this.loaded = false;
			this.skipCount = 0;
		}
		/// <summary>
		/// Each call with skipCount above zero uses up one skip instead of releasing; for example,
		/// with skipCount 2 the third call releases.
		/// </summary>
		public void ReleaseWithSkipCheck()
		{
			if(this.skipCount > 0)
			{
				--this.skipCount;
			}
			else
			{
				this.Release();
			}
		}

		/// <summary>
		/// Frees the texture object and clears the slot, leaving the entry without a texture.
		/// </summary>
		public void Destroy()
		{
			UnityEngine.Object.Destroy(this.tex);
			this.tex = null;

			this.Release();
		}
	}

	public class ManekinTextureCache : MonoBehaviour
	{
		/// <summary>
		/// ETC2 self entries, filled with SELF_COUNT entries by Create.
		/// </summary>
		[SerializeField]
		List<ManekinTextureCacheData> listSelf = new List<ManekinTextureCacheData>();
		/// <summary>
		/// RGBA32 self entries, built by CreateCache32 and freed by DestroyCache32.
		/// </summary>
		[SerializeField]
		List<ManekinTextureCacheData> listSelf32 = new List<ManekinTextureCacheData>();
		/// <summary>
		/// Guest pool sized by Create's others_count; an entry with an empty url is free.
		/// </summary>
		[SerializeField]
		List<ManekinTextureCacheData> listGuest = new List<ManekinTextureCacheData>();
		/// <summary>
		/// Tutorial entries, matched by cacheId.
		/// </summary>
		[SerializeField]
		List<ManekinTextureCacheData> listTuto = new List<ManekinTextureCacheData>();

		private int texWidth;
		private int texHeight;

		private bool created = false;

		private static ManekinTextureCache inst;

		/// <summary>
		/// Indexes into the self lists; both are 0, so main and sub lookups return the same entry
		/// while SELF_COUNT is 1.
		/// </summary>
		const int SELF_TEX = 0;
		const int SELF_SUB = 0;

		const int SELF_COUNT = 1;
		private long selfAvatarId = 0;

		public static ManekinTextureCache Instance
		{
			get
			{
				if(inst == null)
				{
					// Built from the prefab on first access; Awake keeps it across scene loads.
					inst = GameObject.Instantiate(Resources.Load<ManekinTextureCache>("Prefabs/Common/ManekinTextureCache"));
				}

				return inst;
			}
		}

		public bool IsCreated
		{
			get { return this.created; }
		}

		public long SelfAvatarId
		{
			get
			{
				return this.selfAvatarId;
			}
		}

		void Awake()
		{
			DontDestroyOnLoad(this);
		}

		/// <summary>
		/// テクスチャキャッシュを生成します
		/// </summary>
		/// <returns>作成した場合は true、    以前に作成している場合は false</returns>
		public bool Create(int width, int height, int others_count)
		{
			// A second call does nothing and returns false, even with different sizes or counts.
			if(this.created)
			{
				return false;
			}

			var format = TextureFormat.ETC2_RGBA8;

			for(int i = 0; i < SELF_COUNT; ++i)
			{
				this.listSelf.Add(this.CreateCache(width, height, format, i));
			}

			for(int i = 0; i < others_count; ++i)
			{
				// Cache ids separate the groups: self from 0, guests from 10, RGBA32 from 100, and
				// tutorial ids given by the caller.
				this.listGuest.Add(this.CreateCache(width, height, format, i + 10));
			}

			this.texWidth = width;
			this.texHeight = height;

			this.created = true;

			return true;
		}

		ManekinTextureCacheData CreateCache(int width, int height, TextureFormat format, int id = -1)
		{
			var cache = new ManekinTextureCacheData();
			cache.tex = new Texture2D(width, height, format, false);

			cache.cacheId = id;

			return cache;
		}

		public void SetSelfAvatarId(long id)
		{
			this.selfAvatarId = id;
		}

		/// <summary>
		/// 詳細見た時専用、特にいじらなくてもいいかも
		/// </summary>
		/// <param name="instance_id">Instance identifier.</param>
		public void Release(int instance_id)
		{
			// Uses Get, so an id that is not found in any searched list does nothing.
			var cache = this.Get(instance_id);
			if(cache != null)
			{
				cache.Release();
			}
		}

		public void ReleaseGuest()
		{
			var count = this.listGuest.Count;
			for(int i = 0; i < count; ++i)
			{
				this.listGuest[i].Release();
			}
		}

		public bool ReleaseSceneCache()
		{
			if(!this.created)
			{
				return false;
			}

			this.ReleaseGuest();
			// Clears the guest slots, then frees the RGBA32 set unless skipping is active; the
			// result tells whether textures were destroyed.
			return this.DestroyCache32();
		}

		public ManekinTextureCacheData Get(int instance_id)
		{
			// Searches by texture instance id in the self, RGBA32 and guest lists in that order;
			// tutorial entries are not searched.
			var cache = this.listSelf.Find(dt => dt.tex.GetInstanceID() == instance_id);

			if(cache == null)
			{
				cache = this.listSelf32.Find(dt => dt.tex.GetInstanceID() == instance_id);
			}

			if(cache == null)
			{
				cache = this.listGuest.Find(dt => dt.tex.GetInstanceID() == instance_id);
			}

			return cache;
		}

		public ManekinTextureCacheData GetSelf()
		{
			return this.GetSelf(this.selfAvatarId);
		}
		public ManekinTextureCacheData GetSelf(long avatar_id, bool use_32 = true)
		{
			// Any avatar id other than the stored self id counts as the sub avatar. With use_32,
			// the RGBA32 entry is preferred when it exists, otherwise the ETC2 one is used.
			bool is_sub = avatar_id != this.selfAvatarId;

			ManekinTextureCacheData cache = null;
			if(use_32)
			{
				cache = this.GetCache32(is_sub);
			}

			if(cache == null)
			{
				cache = is_sub ? this.listSelf[SELF_SUB] : this.listSelf[SELF_TEX];
			}

			return cache;
		}

		public ManekinTextureCacheData GetGuest(string url)
		{
			// Reuses the entry already holding this url, otherwise takes the first free one, and
			// returns null when all are taken.
			var cache = this.listGuest.Find(dt => dt.url == url);

			if(cache == null)
			{
				// 空いているやつを取得
				cache = this.listGuest.Find(dt => string.IsNullOrEmpty(dt.url));
			}

			// A newly claimed entry takes the url and is marked not loaded.
			if(cache != null && cache.url != url)
			{
				cache.url = url;
				cache.loaded = false;
			}

			return cache;
		}

		public ManekinTextureCacheData GetCache32(bool is_sub = false)
		{
			// Null until CreateCache32 has built the set.
			if(this.listSelf32.Count >= SELF_COUNT)
			{
				return is_sub ? this.listSelf32[SELF_SUB] : this.listSelf32[SELF_TEX];
			}
			else
			{
				return null;
			}
		}

		public ManekinTextureCacheData CreateCache32(bool is_sub = false)
		{
			// Builds the set only once, using the size stored by Create; before Create that size
			// is 0 by 0.
			if(this.listSelf32.Count == 0)
			{
				for(int i = 0; i < SELF_COUNT; ++i)
				{
					this.listSelf32.Add(this.CreateCache(this.texWidth, this.texHeight, TextureFormat.RGBA32, i + 100));
				}
			}

			return this.GetCache32(is_sub);
		}

		public bool DestroyCache32(bool is_sub = false)
		{
			// When skipping is active or no set exists, nothing is destroyed and false is
			// returned.
			if(!this.skipDestroyCache32 && this.listSelf32.Count > 0)
			{
				var count = this.listSelf32.Count;

				for (int i = 0; i < count; ++i) {
					this.listSelf32[i].Destroy();
				}
				this.listSelf32.Clear();

				// After freeing, the avatar texture wait is armed.
				this.ActiveAvatarTextureWait();
				return true;
			}

			return false;
		}

		public bool HasCache32()
		{
			return this.listSelf32.Count >= SELF_COUNT;
		}

		private bool skipDestroyCache32;
		/// <summary>
		/// Returns true only when it changed the flag.
		/// </summary>
		public bool ActiveSkipDestroyCache32()
		{
			if(!this.skipDestroyCache32)
			{
				this.skipDestroyCache32 = true;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns true only when it changed the flag.
		/// </summary>
		public bool DisableSkipDestroyCache32()
		{
			if(this.skipDestroyCache32)
			{
				this.skipDestroyCache32 = false;
				return true;
			}

			return false;
		}

		bool checkAvatarTextureWait;
		bool checkAvatarTextureGet;

		/// <summary>
		/// While a wait is armed, the first call starts a LoadSelf request and calls return true
		/// until it succeeds. On error the request flag is cleared, so the next call retries.
		/// </summary>
		public bool CheckAvatarTextureWait()
		{
			if(this.checkAvatarTextureWait)
			{
				if(!this.checkAvatarTextureGet)
				{
					// 前回のアバター情報を読み直す
					this.checkAvatarTextureGet = true;

					var dao = new UserAvatarTextureDao();
					dao.LoadSelf(true, texs => {
						this.checkAvatarTextureWait = false;
					}, err => {
						Debug.LogError("CheckAvatarTextureWait LoadSelf error");
						this.checkAvatarTextureGet = false;
					});
				}
			}

			return this.checkAvatarTextureWait;
		}

		public void ActiveAvatarTextureWait()
		{
			this.checkAvatarTextureWait = true;
			this.checkAvatarTextureGet = false;
		}

		public ManekinTextureCacheData CreateTutorialCache32(int width, int height, TextureFormat format, int id = -1)
		{
			// A non-negative id returns an existing tutorial entry with that id if there is one; a
			// negative id always creates a new entry.
			ManekinTextureCacheData cache = id >= 0 ? this.listTuto.Find(dt => dt.cacheId == id) : null;

			if (cache == null) {
				cache = this.CreateCache(width, height, format, id);
				this.listTuto.Add(cache);
			}

			return cache;
		}

		public void DestroyTutorial()
		{
			if (this.listTuto.Count > 0) {
				var count = this.listTuto.Count;
				for (int i = 0; i < count; ++i) {
					this.listTuto[i].Destroy ();
				}
				this.listTuto.Clear();
			}
		}

		public bool HasCacheTutorial()
		{
			return this.listTuto.Count > 0;
		}

	}
}
