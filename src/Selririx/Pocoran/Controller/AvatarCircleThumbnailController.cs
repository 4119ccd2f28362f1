/*
 * Shows a user's avatar clipped to a circle, together with a like-level icon and an optional
 * friend mark. Load hides everything, then claims a session object through StartSession. It hands
 * that session to the asynchronous avatar and icon loads, and their callbacks use CheckSession to
 * drop results from superseded loads. The avatar comes from UserAvatarTextureManager and is either
 * borrowed from a TextureCache or decoded into a texture this component owns. The fields texture,
 * uaTexture and textureType record which of these applies, so ReleaseThumbnail frees each kind
 * correctly.
 */
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
	public class AvatarCircleThumbnailController : MonoBehaviour
	{

		/// <summary>
		/// Bit flags tested with &amp; in Load: ATTR_NO_LOAD_THUMB skips the avatar fetch, and
		/// ATTR_FRIEND_ICON lets LoadAttributeIcon set IsFriend and the friend mark.
		/// </summary>
		public const uint ATTR_NO_LOAD_THUMB	= 0x01;
		public const uint ATTR_FRIEND_ICON		= 0x02;
		public const uint ATTR_ALL_ICON			= 0x02;

		/// <summary>
		/// Prefab loaded by the first Create call and then shared by every later Create.
		/// </summary>
		private static AvatarCircleThumbnailController original;

		[SerializeField]
		private GameObject maskNode;

		/// <summary>
		/// Added to maskNode only while an unclipped texture is shown, and destroyed when a clipped
		/// one replaces it.
		/// </summary>
		private Mask mask;

		[SerializeField]
		private RawImage image;

		[SerializeField]
		private GameObject friendMarkNode;

		[SerializeField]
		private RectTransform imageRectTransform;

		[SerializeField]
		private LikeLevelIconController likeLevelIconController;

		public RawImage Image { get { return image; } }

		public bool IsFriend
		{
			get;
			private set;
		}

		/// <summary>
		/// <c>null</c> の場合、一時的にバッファして破棄を行う。
		/// </summary>
		public TextureCache TextureCache
		{
			get;
			private set;
		}

		/// <summary>
		/// Url of the displayed avatar, used to skip reloading the same image and as the key when
		/// releasing a cached texture.
		/// </summary>
		private UserAvatarTexture uaTexture;
		private Texture texture;
		private TextureType textureType;

		/// <summary>
		/// Token object for the current load; callbacks holding any other object are stale.
		/// </summary>
		private GameObject loadingSession;

		void OnDisable()
		{
			// A destroyed session compares equal to null in Unity, so callbacks that arrive after
			// disabling fail CheckSession and stop.
			if (loadingSession != null)
			{
				Destroy(loadingSession);
			}
		}

		/// <summary>
		/// 読み込みを行う。
		/// </summary>
		/// <param name="userProfile">ユーザープロフィール</param>
		/// <param name="attributes">属性</param>
		/// <param name="thumb">非クリップアバターテクスチャ</param>
		/// <param name="maskedThumb">クリップアバターテクスチャ</param>
		/// <param name="session"></param>
		public void Load(UserProfile userProfile, uint attributes = 0x00, UserAvatarTexture maskedThumb = null, UserAvatarTexture thumb = null, GameObject session = null)
		{
			// Hides the previous user's image and icons so they are not shown while the new data
			// loads.
			Hide();

			// A session passed in that equals the current one is kept; any other value destroys
			// the pending session first.
			var o = StartSession(session, userProfile.userAccountId);

			if ((attributes & ATTR_NO_LOAD_THUMB) == 0x00)
			{
				LoadUserAvatarImage(o, userProfile.userAccountId, maskedThumb, thumb);
			}
			LoadLikeLevelIconByProfile(userProfile);
		}

		/// <summary>
		/// 読み込みを行う。
		/// </summary>
		/// <param name="otherUserInformation">他ユーザー情報モデル</param>
		/// <param name="attributes">属性</param>
		/// <param name="thumb">非クリップアバターテクスチャ</param>
		/// <param name="maskedThumb">クリップアバターテクスチャ</param>
		/// <param name="session"></param>
		public void Load(OtherUserInformation otherUserInformation, uint attributes = 0x00, UserAvatarTexture maskedThumb = null, UserAvatarTexture thumb = null, GameObject session = null)
		{
			Hide();

			var o = StartSession(session, otherUserInformation.userProfile.userAccountId);

			if ((attributes & ATTR_NO_LOAD_THUMB) == 0x00)
			{
				LoadUserAvatarImage(o, otherUserInformation.userProfile.userAccountId, maskedThumb, thumb);
			}
			LoadAttributeIcon(o, otherUserInformation, attributes);
		}

		public void LoadLikeLevelIcon(long userAccountId)
		{
			// Unlike the private loads, this callback has no session check and applies its result
			// whenever it arrives; failures are only logged.
			OtherUserDataManager.Instance.Get(userAccountId, (otherUserInfo) =>
			{
				likeLevelIconController.LoadLikeLevelIcon(otherUserInfo.GetCurrentLikeLevel());
			}, (err) =>
			{
				Debug.Log(err);
			});
		}

		public void LoadLikeLevelIconByLikeLevelId(long likeLevelId)
		{
			// An unknown id leaves the icon as it was.
			LikeLevelModel likeLevelModel = ServerMasterManager.Instance.GetLikeLevelById(likeLevelId);
			if (likeLevelModel != null)
			{
				this.likeLevelIconController.LoadLikeLevelIcon(likeLevelModel);
			}
		}

		public void LoadLikeLevelIconByProfile(UserProfile profile)
		{
			likeLevelIconController.LoadLikeLevelIcon(profile.GetCurrendLikeLevelModelForDisplay());
		}

		#region SetAvatarImage

		/// <summary>
		/// テキスチャからサムネイルを設定する。
		/// </summary>
		public void SetAvatarThumbnailImage(Texture texture)
		{
			// A texture of exactly 180 by 180 is treated as already clipped; any other size gets
			// the mask, and null reaches OnTextureLoaded, which hides the image.
			bool isMaskedThumb = texture != null && (texture.width == 180 && texture.height == 180);
			OnTextureLoaded(texture, isMaskedThumb, TextureType.External);
		}
		#endregion

		public void SetFriendMarkVisibility(bool isVisible)
		{
			friendMarkNode.SetActive(isVisible);
		}

		/// <summary>
		/// ユーザーアバター画像を取得して読み込む
		/// </summary>
		/// <param name="session">セッション</param>
		/// <param name="userAccountId"></param>
		/// <param name="maskedThumb">クリップアバターテクスチャ</param>
		/// <param name="thumb">非クリップアバターテクスチャ</param>
		private void LoadUserAvatarImage(GameObject session, long userAccountId, UserAvatarTexture maskedThumb = null, UserAvatarTexture thumb = null)
		{
			// Textures passed by the caller are stored before Get, so the lookup can return them.
			if(thumb != null)
			{
				UserAvatarTextureManager.Instance.Put(userAccountId, thumb);
			}
			if(maskedThumb != null)
			{
				UserAvatarTextureManager.Instance.Put(userAccountId, maskedThumb);
			}
			UserAvatarTextureManager.Instance.Get(userAccountId, userAvatarTextures =>
			{
				if (!CheckSession(session))
				{
					return;
				}

				UserAvatarTexture selectedUserAvatarTexture = null;
				// A "maskedThumb" entry wins at once; otherwise the last "thumb" entry is kept.
				// For example, [thumb, maskedThumb] picks maskedThumb, and [thumb] picks thumb.
				for (int i = 0; i < userAvatarTextures.Count; i++)
				{
					if (userAvatarTextures[i].GetKey() == "maskedThumb")
					{
						selectedUserAvatarTexture = userAvatarTextures[i];
						break;
					}
					else if((userAvatarTextures[i].GetKey() == "thumb"))
					{
						selectedUserAvatarTexture = userAvatarTextures[i];
					}
				}
				if (selectedUserAvatarTexture == null)
				{
					// With neither key present, the session is destroyed and the image stays
					// hidden.
					Abort(session);
					return;
				}

				SetAvatarImage(session, selectedUserAvatarTexture);
			}, error =>
			{
				// Errors are only logged; the session is left in place.
				Debug.LogError("UserAvatarTextureManager.Instance.Get(" + userAccountId + ") failed");
				Debug.LogError(error);
			});
		}

		/// <summary>
		/// Generated textures were created here and are destroyed here, Cached ones are borrowed
		/// from TextureCache and returned to it, and External ones belong to the caller and are
		/// only dropped.
		/// </summary>
		private enum TextureType
		{
			None,
			Generated,
			Cached,
			External,
		}
		/// <summary>
		/// アバター画像のサムネイル取得が完了したときの処理
		/// </summary>
		/// <param name="texture"></param>
		/// <param name="isMaskedThumb">クリップ済みかどうか</param>
		/// <param name="textureType">テクスチャ生成元</param>
		private void OnTextureLoaded(Texture texture, bool isMaskedThumb, TextureType textureType)
		{
			if (texture == null)
			{
				// A null texture releases whatever was shown and leaves the image hidden.
				ReleaseThumbnail(false);
				image.gameObject.SetActive(false);
				return;
			}

			// Passing true for a Generated texture keeps the previous generated texture alive,
			// because SetAvatarImage may have refilled that same object.
			ReleaseThumbnail(textureType == TextureType.Generated);

			if (isMaskedThumb)
			{
				if(imageRectTransform != null)
				{
					imageRectTransform.sizeDelta = new Vector2(texture.width, texture.height);
				}
				if (mask != null)
				{
					Destroy(mask);
					mask = null;
				}
			}
			else
			{
				if(imageRectTransform != null)
				{
					// An unclipped texture is drawn at double size under the Mask; a 128 by 128
					// texture gets a sizeDelta of 256 by 256.
					imageRectTransform.sizeDelta = new Vector2(texture.width * 2, texture.height * 2);
				}
				if (mask == null)
				{
					mask = maskNode.AddComponent<Mask>();
				}
			}
			image.texture = texture;
			image.gameObject.SetActive(true);

			this.texture = texture;
			this.textureType = textureType;
		}

		/// <summary>
		/// テクスチャを設定してアバター画像を生成する。
		/// </summary>
		/// <param name="session">セッション</param>
		/// <param name="thumbnail">アバターテクスチャ</param>
		private void SetAvatarImage(GameObject session, UserAvatarTexture thumbnail)
		{
			// Reached after Hide, so it only needs to show the image again.
			if (uaTexture != null && thumbnail.url == uaTexture.url)
			{
				// 同じURLであれば、手続きをスキップする。
				image.gameObject.SetActive(true);
				return;
			}

			if (TextureCache != null)
			{
				TextureCache.Get(session, thumbnail.url, (tex) =>
				{
					if (!CheckSession(session))
					{
						// A stale result is handed back to the cache so the reference is not held.
						TextureCache.Release(thumbnail.url);
						return;
					}

					OnTextureLoaded(tex, thumbnail.GetKey() == "maskedThumb", TextureType.Cached);

					uaTexture = thumbnail;
				});
			}
			else
			{ 
				// Without a cache, the downloaded bytes are decoded into a Texture2D owned by this
				// component.
				thumbnail.Load((bytes) =>
				{
					if (!CheckSession(session))
					{
						return;
					}

					// Keeps a previously generated texture so LoadImage can refill it instead of
					// allocating a new one; LoadImage replaces the size given to the constructor.
					ReleaseThumbnail(true);
					var tex = texture as Texture2D;
					if(tex == null)
					{
						tex = new Texture2D(256, 256, TextureFormat.ARGB32, false);
					}
					tex.LoadImage(bytes);

					OnTextureLoaded(tex, thumbnail.GetKey() == "maskedThumb", TextureType.Generated);

					uaTexture = thumbnail;

				}, error =>
				{
					Debug.LogError("cannot load texture:" + thumbnail.url);
					Debug.LogError(error);
				});
			}
		}

		/// <summary>
		/// 属性アイコンロード
		/// </summary>
		private void LoadAttributeIcon(GameObject session, OtherUserInformation otherUserInformation, uint attributes)
		{
			if (!CheckSession(session))
			{
				return;
			}

			// 友達アイコン
			if ((attributes & ATTR_FRIEND_ICON) != 0x00)
			{
				IsFriend = otherUserInformation.IsFriend;
				SetFriendMarkVisibility(otherUserInformation.IsFriend);
			}

			LoadLikeLevelIcon(session, otherUserInformation);
		}

		/// <summary>
		/// 好感度アイコンロード
		/// </summary>
		private void LoadLikeLevelIcon(GameObject session, OtherUserInformation otherUserInformation)
		{
			likeLevelIconController.LoadLikeLevelIcon(otherUserInformation.GetCurrentLikeLevel());
		}

		/// <summary>
		/// 一旦非表示にする。
		/// </summary>
		private void Hide()
		{
			image.gameObject.SetActive(false);
			likeLevelIconController.SetVisibility(false);
			friendMarkNode.gameObject.SetActive(false);
		}

		/// <summary>
		/// isForGen true leaves a Generated texture undestroyed; Cached and External entries are
		/// released or dropped either way.
		/// </summary>
		private void ReleaseThumbnail(bool isForGen)
		{
			switch (textureType)
			{
				case TextureType.Cached:
					if (TextureCache != null && uaTexture != null && texture != null)
					{
						TextureCache.Release(uaTexture.url);
						texture = null;
					}

					uaTexture = null;
					break;
				case TextureType.External:
					texture = null;
					uaTexture = null;
					break;
				case TextureType.Generated:
					if (texture != null && !isForGen)
					{
						Destroy(texture);
						texture = null;
						uaTexture = null;
					}
					break;
			}
		}

		public void Release()
		{
			ReleaseThumbnail(false);
		}

		private void Abort(GameObject o)
		{
			if (o != null)
			{
				Destroy(o);
			}
		}
		/// <summary>
		/// Continues only while o is the current session and this object still exists; otherwise o
		/// is destroyed and false is returned.
		/// </summary>
		private bool CheckSession(GameObject o)
		{
			var abort = o == null;
			abort = abort || (o != loadingSession);
			abort = abort || gameObject == null;
			if (abort)
			{
				Abort(o);
				return false;
			}
			return true;
		}
		private GameObject StartSession(GameObject inheritSession, long userAccountId)
		{
			// A new session object is parented to this component, so it is destroyed along with
			// it.
			if (inheritSession == null ||
					inheritSession != loadingSession)
			{
				Abort(loadingSession);

				if (inheritSession == null)
				{
					inheritSession = new GameObject("AvatarCircleThumbnail-Load:" + userAccountId);
					inheritSession.transform.SetParent(transform, false);
				}
				loadingSession = inheritSession;
			}
			return loadingSession;
		}

		/// <summary>
		/// 破棄時の処理を行います。
		/// </summary>
		void OnDestroy()
		{
			Release();
		}
		#region static

		/// <summary>
		/// パーツを生成する。
		/// </summary>
		/// <returns>パーツ</returns>
		public static AvatarCircleThumbnailController Create(Transform parent = null, TextureCache textureCache = null)
		{
			// Later calls reuse the prefab loaded here; each call returns a new instance with the
			// given cache, which may be null.
			if (original == null)
			{
				original = Resources.Load<AvatarCircleThumbnailController>("Prefabs/Common/AvatarCircleThumbnail");
			}

			var o = Instantiate(original);
			o.TextureCache = textureCache;
			if (parent != null)
			{
				o.transform.SetParent(parent, false);
			}

			return o;
		}
		#endregion
	}

}
