/*
 * Drives the texture of a Spine-skinned avatar by recording which item occupies each layer,
 * filling a 2048×2048 texture from cached, downloaded or bundled image data, and turning Spine
 * slot attachments on or off to match. Every init path copies an outfit into the per-layer
 * equipment maps and the itemIds and equipedOwnedIds lists, and rebuilds the attachment and region
 * lookups from the shared spine layer data. It then obtains a texture and finishes with
 * RefreshSlot and the completion callback. Set and Remove edit the working equipment map, and
 * either may chain into SetDefaultItem when LayerCheck asks for a default item. _equipment holds
 * the last committed state, which RestoreEquipment copies back on failure. Save sends the outfit
 * and texture to the server, then mirrors them into user data and a local database.
 */
using DG.Tweening;
using Selririx.Pocoran.Controller;
using Selririx.Framework;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran.Controllers.Common
{
	/// <summary>
	/// Avatarテクスチャの編集を司るクラス
	/// </summary>
	[RequireComponent(typeof(Selririx.Pocoran.Controller.ManekinAnimationController))]
	[RequireComponent(typeof(SkeletonAnimation))]
	public class ManekinTextureController : CustomMonoBehaviour
	{
		/// <summary>
		/// Shortcuts to the singleton managers; each read goes through Instance, so this component
		/// holds no reference of its own.
		/// </summary>
		private static UserDataManager UserDataManagerInstance { get { return UserDataManager.Instance; } }
		private static ServerMasterManager ServerMasterManagerInstance { get { return ServerMasterManager.Instance; } }
		private static OwnedItemManager OwnedItemManagerInstance { get { return OwnedItemManager.Instance; } }
		private static UserAvatarTextureManager UserAvatarTextureManagerInstance { get { return UserAvatarTextureManager.Instance; } }
		private static SceneManager SceneManagerInstance { get { return SceneManager.Instance; } }

		/// <summary>
		/// テクスチャの幅
		/// </summary>
		private const int TEX_WIDTH = 2048;

		/// <summary>
		/// テクスチャの高さ
		/// </summary>
		private const int TEX_HEIGHT = 2048;

		/// <summary>
		/// Spine上のテクスチャ名
		/// </summary>
		public const string manekinTextureName = "manekin";

		/// <summary>
		/// スポイン用
		/// </summary>
		private SpineLayer spineLayer;

		/// <summary>
		/// スポイン用
		/// </summary>
		private SpineOverlap spineOverlap;

		/// <summary>
		/// Manekin(アバターアセットバンドル)用のスケルトンアニメ
		/// </summary>
		public SkeletonAnimation manekin;

		/// <summary>
		/// Manekin用のベーステクスチャ
		/// </summary>
		public Texture2D manekinTexture;

		/// <summary>
		/// Filled on first read by ManekinMaterial from the first material of the first atlas
		/// asset.
		/// </summary>
		private Material manekinMaterial;

		/// <summary>
		/// ローディングが完了しているかどうか
		/// </summary>
		private bool isComplete;

		/// <summary>
		/// 初期化している場合の現在のスキン
		/// </summary>
		public UserOutfit outfit;

		/// <summary>
		/// アニメーションコントローラーの実体
		/// </summary>
		private Selririx.Pocoran.Controller.ManekinAnimationController _ManekinAnimationController;

		/// <summary>
		/// アイテムコントローラーの実体
		/// </summary>
		private Selririx.Pocoran.Controller.ManekinOptionItemController optionItemController;

		/// <summary>
		/// エラー時に実行するプロセス
		/// </summary>
		private Action<Exception> _onError;

		/// <summary>
		/// スキップせず強制的に読み込ませたい場合
		/// </summary>
		private bool skipInitIgnore = false;

		/// <summary>
		/// テクスチャキャッシュデータ
		/// </summary>
		private ManekinTextureCacheData cacheData;

		/// <summary>
		/// デフォルトのアイテムセット
		/// </summary>
		private UserDefaultOutfit defaultOutfit;

		/// <summary>
		/// 必ず表示するレイヤー.
		/// </summary>
		public List<long> RequiredShowLayer = new List<long>();

		/// <summary>
		/// Maps an attachment name to its rectangle in the texture; it is rebuilt from
		/// spineLayer.datas on each init, and InnerSetPixels uses it to place item pixels.
		/// </summary>
		private Dictionary<string, SpineLayerData> region = new Dictionary<string, SpineLayerData>();

		/// <summary>
		/// Maps a layer number to the attachment names drawn on that layer; several names can share
		/// one layer, and InnerSetPixels writes every name listed under an item's first layer.
		/// </summary>
		private Dictionary<long, List<string>> attachments = new Dictionary<long, List<string>>();

		/// <summary>
		/// Working map from layer number to the item occupying it, with one item stored under each
		/// of its layers; Set, Remove and RemoveAll edit this before the change is committed.
		/// </summary>
		private Dictionary<long, UserOutfitData> equipment = new Dictionary<long, UserOutfitData>();

		/// <summary>
		/// Committed copy of equipment, rebuilt after a successful Set, Remove or RemoveAll;
		/// RestoreEquipment rolls back to it.
		/// </summary>
		private Dictionary<long, UserOutfitData> _equipment = new Dictionary<long, UserOutfitData>();

		/// <summary>
		/// Distinct item ids currently worn, kept in step with equipment.
		/// </summary>
		public List<long> itemIds = new List<long>();

		/// <summary>
		/// Filled lazily by the Renderer property.
		/// </summary>
		private MeshRenderer r;

		/// <summary>
		/// Distinct owned item ids currently worn, kept in step with equipment.
		/// </summary>
		public List<long> equipedOwnedIds = new List<long>();

		/// <summary>
		/// モデルキャッシュを構築
		/// </summary>
		/// <returns></returns>
		public static bool InitCache()
		{
			// Asks the shared cache for room for ten textures of TEX_WIDTH by TEX_HEIGHT and
			// returns Create's result unchanged.
			int cacheMax = 10;
			return ManekinTextureCache.Instance.Create(TEX_WIDTH, TEX_HEIGHT, cacheMax);
		}

		/// <summary>
		/// 強制的に再読み込みさせるためのスキップを行わせない場合(ワールドでの別人対応)
		/// </summary>
		public bool SkipInitIgnore {
			get {
				return skipInitIgnore;
			}
			set {
				// CheckInitPlayerSkip reads this once and resets it to false, so setting it forces
				// only the next InitPlayer to reload.
				skipInitIgnore = value;
			}
		}

		/// <summary>
		/// テクスチャキャッシュデータ
		/// </summary>
		public ManekinTextureCacheData CacheData {
			get {
				return cacheData;
			}
		}

		/// <summary>
		/// テクスチャキャッシュの解放
		/// </summary>
		public void ReleaseTextureCache ()
		{
			if (cacheData != null) {
				// The reference is cleared after release, so a second call does nothing.
				cacheData.ReleaseWithSkipCheck();
				cacheData = null;
			}
		}

		/// <summary>
		/// メッシュレンダラー
		/// </summary>
		public MeshRenderer Renderer {
			get {
				if (r == null) {
					r = GetComponent<MeshRenderer>();
				}
				return r;
			}
		}

		public bool Show {
			get {
				// Showing or hiding only toggles the MeshRenderer; skeleton and equipment state
				// are untouched.
				return Renderer.enabled;
			}
			set {
				Renderer.enabled = value;
			}
		}

		/// <summary>
		/// Manekin用スケルトンアニメ
		/// </summary>
		public SkeletonAnimation Manekin {
			get {
				if (manekin == null) {
					manekin = GetComponent<SkeletonAnimation>();
				}
				return manekin;
			}
		}

		/// <summary>
		/// Manekin用のテクスチャ
		/// </summary>
		public Texture2D ManekinTexture {
			get {
				if (manekinTexture == null) {
					// With nothing assigned, falls back to the main texture of the skeleton data
					// asset's first atlas material; after the setter has stored null, that
					// material texture is null too, so this reads null.
					manekinTexture = (Texture2D)Manekin.skeletonDataAsset.atlasAssets[0].materials[0].mainTexture;
				}
				return manekinTexture;
			}
			set {
				var _manekinTexture = value;
				// Assigns to the first atlas material of the skeleton data asset before caching
				// the value locally, so the renderer and the getter agree.
				Manekin.skeletonDataAsset.atlasAssets [0].materials [0].mainTexture = _manekinTexture;
				manekinTexture = _manekinTexture;
			}
		}

		public Material ManekinMaterial {
			get {
				if (manekinMaterial == null) {
					manekinMaterial = Manekin.skeletonDataAsset.atlasAssets [0].materials [0];
				}
				return manekinMaterial;
			}
		}

		/// <summary>
		/// アニメーションコントローラー
		/// </summary>
		public Selririx.Pocoran.Controller.ManekinAnimationController AnimationController {
			get {
				if (_ManekinAnimationController == null) {
					// Looks the component up once and adds it if it is absent.
					_ManekinAnimationController = GetComponent<Selririx.Pocoran.Controller.ManekinAnimationController>();
					if (_ManekinAnimationController == null) {
						_ManekinAnimationController = gameObject.AddComponent<Selririx.Pocoran.Controller.ManekinAnimationController> ();
					}
				}
				// Every read re-applies the current outfit to the controller, so reading this
				// property has that side effect.
				if (outfit != null) {
					// アニメーションがあれば付け替える
					_ManekinAnimationController.SetOutfit(outfit);
				}
				return _ManekinAnimationController;
			}
		}

		/// <summary>
		/// Manekin用のオプションアイテム（目や口)
		/// </summary>
		public Selririx.Pocoran.Controller.ManekinOptionItemController OptionItemController {
			get {
				if (optionItemController == null) {
					// May stay null, because no component is added when it is absent; InitPlayer
					// checks for that.
					optionItemController = GetComponent<Selririx.Pocoran.Controller.ManekinOptionItemController>();
				}
				return optionItemController;
			}
		}

		/// <summary>
		/// ロードが完了したかどうか
		/// </summary>
		public bool IsLoadComplete {
			get {
				return isComplete;
			}
		}

		/// <summary>
		/// テクスチャのKey(圧縮テクスチャ, トゥルーカラーのテクスチャ)
		/// </summary>
		public string AvatarKey {
			get {
				// Chooses which stored texture variant to request: the true-colour key when
				// IsUseTrueColor holds, otherwise the compressed key.
				return IsUseTrueColor ? "avatar" : "avatarCompressed";
			}
		}

		/// <summary>
		/// トゥルーカラーのテクスチャを利用しているか
		/// </summary>
		public bool IsUseTrueColor {
			get {
				// True colour requires the current texture to be ARGB32 or RGBA32 and, once the
				// shared cache exists, that it also holds 32-bit entries. For example, an RGBA32
				// texture with a cache lacking 32-bit entries yields false, and so does a null
				// texture.
				var isTrueColor = false;
				if (ManekinTexture != null) {
					isTrueColor = (ManekinTexture.format == TextureFormat.ARGB32 || ManekinTexture.format == TextureFormat.RGBA32);
				}

				if (ManekinTextureCache.Instance.IsCreated) {
					isTrueColor &= ManekinTextureCache.Instance.HasCache32();
				}
				return isTrueColor;
			}
		}

		/// <summary>
		/// OldPocoranRefactoring: 初期化しているか.
		/// </summary>
		public bool IsInit()
		{
			// Holds only after an init path has fetched spineLayer and the skeleton exists.
			return spineLayer != null && Manekin.Skeleton != null;
		}

		/// <summary>
		/// モデルテスト表示用に初期化する.
		/// モデルテスト表示用のスキンをブレンドし初期化したあと表示する.
		/// 独自でロードした圧縮テクスチャをセット.
		/// </summary>
		/// <param name="outfit">Outfit.</param>
		/// <param name="defaultOutfit">Default outfit.</param>
		/// <param name="binary">Compressed Texture Bynary</param>
		/// <param name="onComplete">On complete.</param>
		public void InitTutorialManekin(UserOutfit outfit, UserDefaultOutfit defaultOutfit, byte[] binary, Action onComplete = null)
		{
			// Layer and overlap definitions come from the client data singleton.
			spineLayer = SingletonMonoBehaviour<ClientDataManager>.Instance.spineLayer;
			spineOverlap = SingletonMonoBehaviour<ClientDataManager>.Instance.spineOverlap;
			// Clears every lookup and worn-item list so nothing from an earlier outfit survives.
			attachments.Clear();
			region.Clear();
			itemIds.Clear();
			equipment.Clear();
			_equipment.Clear();
			equipedOwnedIds.Clear();
			this.defaultOutfit = defaultOutfit.CreateCopy();
			this.outfit = outfit.CreateCopy();
			// 可否フラグOFF
			isComplete = false;
			// アニメーションコントローラーがあれば付け替える
			AnimationController.SetOutfit(this.outfit);
			// 着ている下着のセット
			var count = this.outfit.items.Count;
			// Each item is registered under every layer it covers, in both equipment and the
			// committed snapshot; a later item on the same layer replaces the earlier one.
			for (var i = 0; i < count; i++) {
				var setItem = this.outfit.items [i];
				foreach (var l in setItem.layers) {
					equipment [l] = setItem;
					_equipment [l] = setItem;
				}
				itemIds.AddIfNotExists (this.outfit.items [i].itemId);
				equipedOwnedIds.AddIfNotExists (this.outfit.items [i].ownedIdentifiedItemId);
			}
			// pngファイルのattachmentに同じのが使われている場合
			foreach (var si in spineLayer.datas) {
				// One layer can carry several attachment names, so names are collected in a list
				// per layer, while region is keyed by name.
				if (!attachments.ContainsKey (si.layer)) {
					attachments[si.layer] = new List<string>();
				}
				attachments[si.layer].Add(si.name);
				region[si.name] = si;
			}
			// 初期のテクスチャをコピーしている
			ManekinTexture = ManekinTextureCache.Instance.CreateTutorialCache32(TEX_WIDTH, TEX_HEIGHT, TextureFormat.RGBA32, GetInstanceID()).tex;
			// ローカルの圧縮テクスチャを読み込む
			InnerLoadTutorialTexture(binary, onComplete);
		}

		/// <summary>
		/// ローカルのテスト用圧縮テクスチャをセットして表示
		/// </summary>
		/// <param name="binary"></param>
		/// <param name="onComplete"></param>
		void InnerLoadTutorialTexture(byte[] binary, Action onComplete)
		{
			// Unity's LoadImage decodes the image bytes into the texture, resizing it to the
			// image; slots are refreshed afterwards so attachments match the equipment map.
			ManekinTexture.LoadImage(binary);
			RefreshSlot();
			isComplete = true;
			if (onComplete != null) {
				onComplete();
			}
		}

		/// <summary>
		/// ワールドの場合などInitPlayerと違い着替えられない(便宜上今までのものをそのまま利用した.)
		/// </summary>
		/// <param name="outfit"></param>
		/// <param name="defaultOutfit"></param>
		/// <param name="url"></param>
		/// <param name="onComplete"></param>
		/// <param name="onError"></param>
		public void InitManekin(UserOutfit outfit, UserDefaultOutfit defaultOutfit, string url, Action onComplete, Action<Exception> onError)
		{
			// Downloads the texture bytes with the common API headers and runs the tutorial init
			// on success; download errors go straight to onError, and AddTo ties the subscription
			// to this component's lifetime.
			ObservableWWW.GetAndGetBytes(url, APIManager.CreateCommonHeader(0), null)
			.Subscribe(
				(binary) => {
				InitTutorialManekin(outfit, defaultOutfit, binary, onComplete);
			}, onError
					).AddTo(this);
		}

		/// <summary>
		/// プレイヤーの初期化
		/// </summary>
		/// <param name="outfit"></param>
		/// <param name="key"></param>
		/// <param name="onComplete"></param>
		/// <param name="onError"></param>
		public void InitPlayer(UserOutfit outfit, string key, Action onComplete, Action<Exception> onError = null)
		{
			if (OptionItemController != null) {
				// Option items are initialised before the skip check, so they follow the requested
				// outfit even when the texture load is skipped.
				OptionItemController.Init(outfit);// マステがバンドルよりも前に.
			}
			if (CheckInitPlayerSkip(outfit, onComplete, onError)) {
				return;
			}
			Debug.LogWarning ("InitPlayer ");
			// The default outfit is picked by the avatar's position in the user's outfit list;
			// when the avatar is absent, FindIndex gives -1 and Find returns the entry with Index
			// -1 or null.
			var index = UserDataManagerInstance.GetOutfit().FindIndex(a => a.avatarId == outfit.avatarId);
			defaultOutfit = UserDataManagerInstance.GetDefaultOutfit().Find(a => a.Index == index);
			// initして一通り着替えられるようにしたら着替えられるフラグをONにする
			isComplete = false;
			// Hidden until the texture is ready; CompleteLoadAvatarTexture shows it again.
			Show = false;
			// outfitを生成する、複製.
			var o = new UserOutfit();
			o.avatarId = outfit.avatarId;
			o.items = new List<UserOutfitData>();
			foreach (var item in outfit.items) { 
				var i = new UserOutfitData();
				i.itemId = item.itemId;
				i.ownedIdentifiedItemId = item.ownedIdentifiedItemId;
				i.layers = new List<long>();
				foreach (var l in item.layers) {
					i.layers.Add(l);
				}
				o.items.Add(i);
			}
			this.outfit = o;
			// アニメーションがあれば付け替える
			AnimationController.SetOutfit(outfit);
			// 着ている下着のセット
			itemIds.Clear();
			equipment.Clear();
			_equipment.Clear();
			equipedOwnedIds.Clear();
			var count = o.items.Count;
			for (var i = 0; i < count; i++) {
				var setItem = o.items[i];
				foreach (var l in setItem.layers) {
					equipment[l] = setItem;
					_equipment[l] = setItem;
				}
				itemIds.AddIfNotExists (o.items [i].itemId);
				equipedOwnedIds.AddIfNotExists (o.items [i].ownedIdentifiedItemId);
			}
			// Loads the texture for the logged-in account; passing true makes the avatar visible
			// once loading finishes.
			InnerInit(UserDataManagerInstance.GetProfile().userAccountId, outfit.avatarId, key, onComplete, onError, true);
		}

		bool CheckInitPlayerSkip(UserOutfit tar, Action onComplete, Action<Exception> onError)
		{
			// Returns true when the request has been handled here and InitPlayer must stop. No
			// skip is done right after user creation.
			if (SceneManagerInstance.IsJustUserCreated()) {
				return false;
			}
			// 初期化強制
			if (skipInitIgnore) {
				// The force flag is consumed, so only one call bypasses the skip.
				skipInitIgnore = false;
				return false;
			}
			// 同じスキンは無視
			if (outfit != null && outfit.CheckSameItem(tar)) {
				if (outfit.avatarId != tar.avatarId) {
					outfit.avatarId = tar.avatarId;
				}
				if (ManekinTexture == null) {
					UserAvatarTextureManagerInstance.Load(UserDataManagerInstance.GetProfile().userAccountId, outfit.avatarId, AvatarKey, (cache) => {
						OnLoadAvatarTexture(cache, () => {
							SkipLoad(onComplete);
						}, true);
					}, onError);
				} else {
					SkipLoad(onComplete);
				}
				return true;
			}
			return false;
		}
		/// <summary>
		/// プレイヤーの初期化（強制鍵指定）
		/// </summary>
		/// <param name="outfit"></param>
		/// <param name="onComplete"></param>
		/// <param name="onError"></param>
		public void InitPlayer(UserOutfit outfit, Action onComplete, Action<Exception> onError = null, string forceKey = null)
		{
			// A given forceKey replaces the key derived from the texture format.
			InitPlayer(outfit, forceKey ?? AvatarKey, onComplete, onError);
		}

		public void InitPlayer(int index, Action onComplete, Action<Exception> onError = null)
		{
			// Waits until user data is initialised, then uses the outfit at index; an index out of
			// range throws inside the callback.
			CoroutineCommon.WaitForCondition(()=>{return UserDataManagerInstance.IsInit();}, ()=>{
				var newOutfitList = UserDataManagerInstance.GetOutfit();
				UserOutfit targetOutfit = newOutfitList[index];
				InitPlayer(targetOutfit, AvatarKey, onComplete, onError);
			});
		}

		public void LoadPlayerAvaterTexture(Action onComplete, Action<Exception> onError = null, bool deleteHash = false)
		{
			var userId = UserDataManagerInstance.GetProfile().userAccountId;
			UserAvatarTextureManagerInstance.Get(userId, result => 
				{
					if(deleteHash)
					{
						// With deleteHash, the stored hash is removed for the texture entry whose
						// key equals AvatarKey, evaluated before the texture is released.
						var dir = result.Find((UserAvatarTexture dt) => {
							return dt.GetKey() == AvatarKey;
						}).FilePath;
						HashUtil.DeleteHash(dir);
					}

					if (ManekinTexture != null) {
						// The current texture goes back to the cache by its instance id before a
						// new one is requested.
						ManekinTextureCache.Instance.Release(ManekinTexture.GetInstanceID());
						ManekinTexture = null;
					}

					ManekinTextureCache.Instance.CreateCache32(false);

					// The setter has just cleared both the field and the material texture, so
					// IsUseTrueColor is false here and AvatarKey yields the compressed key.
					UserAvatarTextureManagerInstance.Load(userId, outfit.avatarId, AvatarKey, ( ManekinTextureCacheData cache ) => {
						OnLoadAvatarTexture(cache, onComplete, true);
					}, onError);
				}, onError
				);
		}

		public void InitOtherPlayer(long userId, UserOutfit outfit, Action onComplete, Action<Exception> onError = null, long? outfitAlbumId = null, string url = null)
		{
			isComplete = false;
			Show = false;
			// Unlike InitPlayer, the caller's outfit is stored as is, so its items' layers may be
			// rewritten in place below.
			this.outfit = outfit;
			// アニメーションがあれば付け替える
			AnimationController.SetOutfit(outfit);
			// 着ている下着のセット
			itemIds.Clear();
			equipment.Clear();
			_equipment.Clear();
			equipedOwnedIds.Clear();
			var count = outfit.items.Count;
			for (var i = 0; i < count; i++) {
				var setItem = outfit.items[i];
				if (setItem.layerIds != null) {
					// A comma-separated layerIds string overrides layers, for example "3,12"
					// becomes [3, 12]; long.Parse throws on a non-numeric part.
					var lstr = setItem.layerIds.Split(',');
					setItem.layers = lstr.Select(e => long.Parse(e)).ToList();
				}
				foreach (var l in setItem.layers) {
					equipment[l] = setItem;
					_equipment[l] = setItem;
				}
				itemIds.AddIfNotExists (outfit.items [i].itemId);
				equipedOwnedIds.AddIfNotExists (outfit.items [i].ownedIdentifiedItemId);
			}
			// A url or outfitAlbumId picks a different texture source in InnerLoad.
			InnerInit(userId, outfit.avatarId, AvatarKey, onComplete, onError, true, outfitAlbumId, url);
		}

		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="userId">User identifier.</param>
		/// <param name="avatarId">Avatar identifier.</param>
		/// <param name="key">Key.</param>
		/// <param name="onComplete">On complete.</param>
		/// <param name="onError">On error.</param>
		/// <param name="isShow">テクスチャが出来上がるまでUIを非表示</param>
		void InnerInit(long userId, long avatarId, string key, Action onComplete, Action<Exception> onError, bool isShow, long? outfitAlbumId = null, string url = null)
		{
			// region and attachments are rebuilt before loading because RefreshSlot and
			// InnerSetPixels depend on both.
			spineLayer = SingletonMonoBehaviour<ClientDataManager>.Instance.spineLayer;
			spineOverlap = SingletonMonoBehaviour<ClientDataManager>.Instance.spineOverlap;
			attachments.Clear();
			region.Clear();
			// pngファイルのattachmentに同じのが使われている場合
			foreach (var si in spineLayer.datas) {
				if (!attachments.ContainsKey(si.layer)) {
					attachments[si.layer] = new List<string>();
				}
				attachments[si.layer].Add(si.name);
				region[si.name] = si;
			}
			InnerLoad(userId, avatarId, key, onComplete, onError, isShow, outfitAlbumId, url);
		}

		/// <summary>
		/// ネットワークからテクスチャを取得し画像データを生成する(こちらのテクスチャにピクセルを加える場合)
		/// </summary>
		/// <param name="key"></param>
		/// <param name="onComplete"></param>
		/// <param name="onError"></param>
		/// <param name="isShow"></param>
		void InnerLoad(long userId, long avatarId, string key, Action onComplete, Action<Exception> onError, bool isShow, long? outfitAlbumId = null, string url = null)
		{
			// Takes one of three sources: a direct URL, an outfit album texture, or the user's
			// stored avatar texture.
			if (url != null) {
				ObservableWWW.GetAndGetBytes(url, null)
					.Subscribe(
						(bytes) => {
						// The downloaded bytes are used only while the cache entry is not yet
						// loaded; otherwise skipCount is increased and the existing texture is
						// shown without refreshing slots.
						var cache = UserAvatarTextureManagerInstance.GetCacheData(userId, avatarId, key, url, false);
						if (cache != null) {
							SetManekinTexture(cache);
							if (cache.loaded == false) {
								var compress = UserAvatarTexture.LoadCompressedAvatar(bytes);
								UserAvatarTextureManager.LoadImage(ManekinTexture, compress);
								cache.url = url;
								CompleteLoadAvatarTexture(onComplete, isShow);
							} else {
								cache.skipCount++;
								SkipLoad(onComplete);
							}
						} else {
							// Without a cache entry the renderer is still enabled and onComplete
							// runs, but isComplete stays false.
							cacheData = null;
							SkipLoad(onComplete);
						}
					}, onError
					);
			} else {
				if (outfitAlbumId == null) {
					// With no album id, the user's own stored avatar texture is loaded.
					UserAvatarTextureManagerInstance.Load(userId, avatarId, key, (cache) => {
						OnLoadAvatarTexture(cache, onComplete, isShow);
					}, onError);
				} else {
					UserAvatarTextureManagerInstance.LoadFromOutfitAlbumTexture((long)outfitAlbumId, key, (cache) => {
						OnLoadAvatarTexture(cache, onComplete, isShow);
					}, onError);
				}
			}
		}

		/// <summary>
		/// ロードスキップ処理
		/// </summary>
		void SkipLoad(Action onComplete = null)
		{
			// Shows the renderer and calls back, without touching slots or isComplete.
			Renderer.enabled = true;
			if (onComplete != null) {
				onComplete();
			}
		}

		/// <summary>
		/// 画像読み込み完了
		/// </summary>
		/// <param name="cache"></param>
		/// <param name="onComplete"></param>
		/// <param name="isShow"></param>
		void OnLoadAvatarTexture(ManekinTextureCacheData cache, Action onComplete, bool isShow)
		{
			if (cache != null) {
				// A null cache ends in SkipLoad, so callers still get onComplete while isComplete
				// stays unchanged.
				SetManekinTexture (cache);
				CompleteLoadAvatarTexture (onComplete, isShow);
			} else {
				cacheData = null;
				SkipLoad (onComplete);
			}
		}

		/// <summary>
		/// テクスチャのセット
		/// </summary>
		/// <param name="cache"></param>
		void SetManekinTexture(ManekinTextureCacheData cache)
		{
			if (cache != null) {
				// The object is renamed after the native texture pointer, which ties its name to
				// the texture in use.
				gameObject.name = "SpineObject:" + cache.tex.GetNativeTexturePtr();
				ManekinTexture = cache.tex;
			}
			// Assigned even when cache is null, which clears the held entry.
			cacheData = cache;
		}

		/// <summary>
		/// 画像読み込み完了のコアプロセス
		/// </summary>
		/// <param name="onComplete"></param>
		/// <param name="isShow"></param>
		void CompleteLoadAvatarTexture(Action onComplete, bool isShow)
		{
			// Slots first, then visibility, then the flag, so the callback sees a finished avatar.
			RefreshSlot();
			Show = isShow;
			isComplete = true;
			if (onComplete != null) {
				onComplete();
			}
		}

		public void RefreshSlot()
		{
			// Resets every slot to the setup pose. Each changeable layer entry then shows its own
			// attachment when its layer is equipped or listed in RequiredShowLayer, and is cleared
			// otherwise. The entry's name serves as both slot and attachment name, and entries
			// that are not changeable keep their setup-pose attachment.
			Manekin.Skeleton.SetSlotsToSetupPose();
			foreach (var i in spineLayer.datas) {
				if (i.changeable) {
					string attach = null;
					if (equipment.ContainsKey(i.layer) || RequiredShowLayer.Contains(i.layer)) {
						attach = i.name;
					}
					Manekin.skeleton.SetAttachment(i.name, attach);
				}

			}
		}

		/// <summary>
		/// アバターに対して着る
		/// [着替え画面で使われる場合に利用する)]
		/// </summary>
		/// <param name="item"></param>
		/// <param name="onComplete"></param>
		public void Set(long id, long itemId, Action onComplete, Action<Exception> onError)
		{
			_onError = onError;
			isComplete = false;

			// The new item gets its layers only after the asset bundle reports them.
			var item = new UserOutfitData();
			item.itemId = itemId;
			item.ownedIdentifiedItemId = id;

			var _onComplete = onComplete;
			SingletonMonoBehaviour<ManekinAssetBundleManager>.Instance.Load(itemId, (a) => {
				var layers = new List<long>();
				foreach(var l in a.layers) {
					// For an occupied layer, the first free layer in the overlap table is used
					// instead. If none is free, the old occupant is removed from all its layers.
					// Example: layer 5 occupied, overlaps 6 then 7, 6 free gives layer 6; with
					// both taken the item keeps 5 and the old item is stripped.
					if (equipment.ContainsKey(l)) {
						var targetLayer = l;
						var ovr = SingletonMonoBehaviour<ClientDataManager>.Instance.GetOverlapLayers(targetLayer);
						if (ovr != null && ovr.Count > 0) {
							for(var j = 0; ovr.Count > j; j++) {
								if (equipment.ContainsKey(ovr[j].layerNumber) == false) {
									targetLayer = ovr[j].layerNumber;
										break;
									}
								}
						}
						if (equipment.ContainsKey(targetLayer)) {
							var i = equipment[targetLayer];
							foreach(var l2 in i.layers) {
								equipment.Remove(l2);
							}
						}
						layers.Add(targetLayer);
					} else {
						layers.Add(l);
					}
				}
				item.layers = layers;
				
				// Overwrites any item still holding these layers.
				foreach(var l in layers) {
					equipment[l] = item;
				}

				// Defaultのアクセ・髪が無効になるので有効にしなければならないかどうか
				var equiped = new List<long>(equipment.Keys);
				// When LayerCheck requests a default item, this call's callback is dropped and the
				// nested Set delivers onComplete; its SetPixels paints every equipped item,
				// including this one.
				var defaultItemId = LayerCheck(equiped);
				if (defaultItemId > 0) {
					_onComplete = null;
					SetDefaultItem(defaultItemId, onComplete, onError);
				} else {
					// Commits after painting by rebuilding _equipment, outfit.items and both id
					// lists from equipment, so an item spanning several layers is listed once.
					SetPixels(()=>{
						// 着たものを反映する
						_equipment.Clear();
						outfit.items.Clear();
						equipedOwnedIds.Clear();
						itemIds.Clear();
						foreach (var e in equipment) {
							_equipment[e.Key] = e.Value;
							outfit.items.AddIfNotExists(e.Value);
							equipedOwnedIds.AddIfNotExists(e.Value.ownedIdentifiedItemId);
							itemIds.AddIfNotExists(e.Value.itemId);
						}
						outfit.InvalidateAttributes();
						RefreshSlot();
						isComplete = true;
					if (_onComplete != null) {
						_onComplete();
					}
				});
				}
			}, (error) => {
				// A bundle load failure rolls back to the committed state and still marks loading
				// complete.
				RestoreEquipment();
				if (onError != null) {
					onError(error);
				}
				isComplete = true;
			});
		}

		public void Set(OwnedIdentifiedItem item, Action onComplete, Action<Exception> onError)
		{
			Set(item.id, item.itemId, onComplete, onError);
		}

		/// <summary>
		/// バンドルルームテクスチャにレイヤーテクスチャをセットする
		/// </summary>
		public void SetPixels(Action onComplete)
		{
			// Painting needs a 32-bit texture; when the current one is not true colour, a 32-bit
			// cache texture for the avatar is fetched and installed first.
			if (IsUseTrueColor == false) {
				UserAvatarTextureManagerInstance.GetCacheTexture32(outfit.avatarId, (cache) => {
					SetManekinTexture(cache);
					StartCoroutine(InnerSetPixels(onComplete));
				});
			} else {
				StartCoroutine(InnerSetPixels(onComplete));
			}
		}
		
		/// <summary>
		/// 着ている服のレイヤーのアイテムにデフォルトアイテムが存在するならばそのアイテムIDを返す
		/// </summary>
		/// <param name="equiped"></param>
		/// <returns></returns>
		long LayerCheck(List<long> equiped)
		{
			if (defaultOutfit == null) {
				// Without defaultOutfit this returns -1; callers act only on positive ids.
				Debug.LogError("Default Outfit Data is Null");
				return -1;
			}
			// マスタのデフォルトアイテムの無効レイヤ
			var disableLayers = SingletonMonoBehaviour<ClientDataManager>.Instance.GetDisableDefaultOutfitLayers(equiped);
			var defaultItemIds = ServerMasterManagerInstance.GetDisableDefaultOutfit(equipment.Values.ToList<UserOutfitData>().ConvertAll<long>(a => a.itemId));
			foreach (var r in defaultItemIds) {
				disableLayers.AddIfNotExists(r);
			}
			return defaultOutfit.GetRequiredItemId(equiped, disableLayers);
		}

		void SetDefaultItem(long itemId, Action onComplete, Action<Exception> onError)
		{
			OwnedIdentifiedItem identified;
			// In dummy mode a placeholder owned item is made whose id is the negated item id, for
			// example item 300 gets id -300.
			if (UserSettings.IsDummy()) {
				identified = new OwnedIdentifiedItem();
				identified.id = -itemId;
				identified.itemId = itemId;
			} else {
				// 同じアイテムIDで存在すればそのIDを利用する。
				var sameItemId = UserDataManagerInstance.GetOutfit(outfit.avatarId).items.Find(a => a.itemId == itemId);
				if (sameItemId != null) {
					identified = OwnedItemManagerInstance.GetIdentifiedItemById(sameItemId.ownedIdentifiedItemId);
				} else {
					identified = 
						OwnedItemManagerInstance.GetUnusedIdentifiedItem(itemId);
				}
			}
			// Set can call LayerCheck and SetDefaultItem again, repeating until no default item is
			// required.
			Set(identified.id, itemId, onComplete, onError);
		}

		/// <summary>
		/// 全てのアイテムをはずす
		/// </summary>
		/// <param name="onComplete"></param>
		/// <param name="onError"></param>
		public void RemoveAll(Action onComplete, Action<Exception> onError)
		{
			// 刺さっているアイテムの削除
			equipment.Clear();
			equipedOwnedIds.Clear();
			itemIds.Clear();
			// equipment is empty at this point, so LayerCheck decides from no equipped layers at
			// all.
			var equiped = new List<long>(equipment.Keys);
			var defaultItemId = LayerCheck(equiped);
			if (defaultItemId > 0) {
				SetDefaultItem(defaultItemId, onComplete, onError);
				return;
			}
			// スロットのデフォルトに戻す
			RefreshSlot();
			// 元に戻す
			_equipment.Clear();
			outfit.items.Clear();
			// equipment is empty here, so _equipment ends up empty as well.
			foreach (var i in equipment) {
				_equipment[i.Key] = i.Value;
			}
			outfit.InvalidateAttributes();
			isComplete = true;
			// コールバックを実行
			if (onComplete != null) {
				onComplete();
			}
		}

		/// <summary>
		/// アバターの特定のアイテムをはずす
		/// [クローゼットや着替え画面で利用する]
		/// </summary>
		/// <param name="item"></param>
		/// <param name="onComplete"></param>
		public void Remove(long id, Action onComplete, Action<Exception> onError)
		{
			isComplete = false;
			// 刺さっているアイテムの削除
			var removes = new List<long>();
			equipedOwnedIds.Clear ();
			itemIds.Clear ();
			// Collects every layer held by the owned id while rebuilding the id lists from the
			// remaining items; removal happens after the loop because the dictionary can't change
			// while being enumerated.
			foreach (var i in equipment) {
				if (i.Value.ownedIdentifiedItemId == id) {
					removes.Add(i.Key);
				} else {
					equipedOwnedIds.AddIfNotExists (i.Value.ownedIdentifiedItemId);
					itemIds.AddIfNotExists (i.Value.itemId);
				}
			}
			foreach (var r in removes) {
				equipment.Remove(r);
			}

			// Defaultのアクセ・髪が無効になるので有効にしなければならないかどうか
			var equiped = new List<long>(equipment.Keys);
			var defaultItemId = LayerCheck(equiped);
			if (defaultItemId > 0) {
				SetDefaultItem(defaultItemId, onComplete, onError);
				return;
			}

			// スロットのデフォルトに戻す
			RefreshSlot();

			// 元に戻す
			_equipment.Clear();
			// Commits the shrunken equipment. No pixels are repainted; the freed layers vanish
			// because RefreshSlot cleared their attachments.
			outfit.items.Clear();
			foreach (var i in equipment) {
				_equipment[i.Key] = i.Value;
				outfit.items.AddIfNotExists(i.Value);
			}
			outfit.InvalidateAttributes();
			isComplete = true;

			// コールバックを実行
			if (onComplete != null) {
				onComplete();
			}
		}

		/// <summary>
		/// レイヤーにテクスチャをセットする(アバターデータに個々のレイヤーデータをセット)
		/// </summary>
		/// <param name="onComplete"></param>
		IEnumerator InnerSetPixels(Action onComplete)
		{
			// Visits equipment values, so an item spanning several layers is painted once per
			// layer. Each visit copies the bundle textures into the regions of the attachments
			// listed under the item's first layer.
			Manekin.Skeleton.SetSlotsToSetupPose();
			foreach (var l in equipment.Values) {
				var data = SingletonMonoBehaviour<ManekinAssetBundleManager>.Instance.Load(l.itemId);
				var textureNames = attachments[data.layers[0]];
				foreach (var n in textureNames) {
					// The part name is the attachment name after its first slash, for example
					// "body/arm" gives "arm"; a name without a slash is used whole because IndexOf
					// returns -1.
					var part =  n.Substring(n.IndexOf("/") + 1);
					if (!data.map.ContainsKey(part)) {
						Debug.LogError(data.itemId + ":" + part);
						continue;
					}
					var tex = data.map[part];
					var itemId = data.itemId;
					Color[] colors = null;
					if (tex != null)
					{
						try {
							colors = tex.GetPixels();
						} catch (Exception e) {
							Debug.LogError(e);
							AlertManager.Instance.ShowAlert("エラーコード：" + itemId + "\n\nアイテムの情報が\n取得できませんでした\n\nお手数ですが運営まで\nお問い合わせください", false);
							RestoreEquipment();
							yield break;
						}
					}
					var si = region[n];
					// Region y is measured from the top while SetPixels counts rows from the
					// bottom; a 100-pixel-high region at y 0 on a 2048 texture starts at row 1948.
					var posY = ManekinTexture.height - si.y - si.height;
					ManekinTexture.SetPixels(si.x, posY, si.width, si.height, colors);
				}
				// Uploads the changes once per item; false skips recomputing mipmaps.
				ManekinTexture.Apply(false);
			}
			if (onComplete != null) {
				onComplete();
			}
		}

		/// <summary>
		/// アバターをセーブする
		/// </summary>
		/// <param name="onComplete"></param>
		/// <param name="onError"></param>
		public void Save(Action onComplete, Action<Exception> onError, Func<bool> term = null, long? outfitAlbumId = null)
		{
			var outfitDao = new UserOutfitSaveDao();
			// Sends the outfit together with the current texture; on success the locally saved
			// outfit for this avatar is replaced with copies of the items.
			outfitDao.Request(outfit, onError, () =>
			              {
				var o = UserDataManagerInstance.GetOutfit(outfit.avatarId);
				o.items.Clear();
				foreach (var item in outfit.items) {
					var i = new UserOutfitData();
					i.itemId = item.itemId;
					i.ownedIdentifiedItemId = item.ownedIdentifiedItemId;
					if( i.ownedIdentifiedItemId <= 0 ){
						// Items without an owned id take the last unused owned copy of their item
						// id.
						var unused = OwnedItemManagerInstance.GetUnusedIdentifiedItems(i.itemId);
						i.ownedIdentifiedItemId = unused[unused.Count-1].id;
					}
					i.layers = new List<long>();
					foreach (var l in item.layers) {
						i.layers.Add(l);
					}
					o.items.Add(i);
				}
				// The working outfit itself is written to SQLite, and user data is refreshed
				// before onComplete.
				UserOutfitDataToSqlite(outfit);
				UserDataManagerInstance.RefreshOutfit();
				if(onComplete != null) {
					onComplete();
				}
			}, term, ManekinTexture, outfitAlbumId);
		}

		/// <summary>
		/// 着替えユーザーデータをSqliteに書き込む。
		/// </summary>
		/// <param name="outfitData"></param>
		public void UserOutfitDataToSqlite(UserOutfit outfitData)
		{
			// Mutates each item, storing the avatar id and a comma-joined layerIds string, for
			// example [3, 12] becomes "3,12", the format InitOtherPlayer splits back into layers.
			Rdb rdbobj = Rdb.Instance;
			var convertedItemsData = new List<UserOutfitData>();
			var itemsCount = outfitData.items.Count;
			for (var i = 0; i < itemsCount; i++)
			{
				var itemsData = outfitData.items[i];
				var layersCount = itemsData.layers.Count;
				var layersStr = string.Empty;
				for (var j = 0; j < layersCount; j++)
				{
					var layers = itemsData.layers[j];
					
					layersStr += (j == 0) ? (layers.ToString()) : ("," + layers.ToString());

					// Set inside the layer loop, so an item with no layers keeps its previous
					// avatarId and gets an empty layerIds.
					itemsData.avatarId = outfitData.avatarId;
				}
				itemsData.layerIds = layersStr;

				// Each item is written to the local database on its own.
				rdbobj.RegistrationDataAtLocalDB(itemsData, true);
			}
		}

		/// <summary>
		/// エラー時は元に戻す
		/// </summary>
		void RestoreEquipment()
		{
			// Rebuilds equipment, both id lists and outfit.items from _equipment. outfit.items
			// uses Add, so an item spanning several layers is added once per layer.
			equipment.Clear();
			itemIds.Clear();
			equipedOwnedIds.Clear();
			outfit.items.Clear();
			foreach (var i in _equipment) {
				equipedOwnedIds.AddIfNotExists (i.Value.ownedIdentifiedItemId);
				itemIds.AddIfNotExists (i.Value.itemId);
				equipment[i.Key] = i.Value;
				outfit.items.Add(i.Value);
			}
			outfit.InvalidateAttributes();
			// Slots are refreshed, but pixels already painted stay in the texture.
			RefreshSlot();
		}
	}
}
