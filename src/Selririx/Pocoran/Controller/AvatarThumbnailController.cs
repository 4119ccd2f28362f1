/*
 * Shows a user's square avatar with a like-level icon whose position and scale follow the
 * component's size. Load hides the image and icon, then claims a session object through
 * StartSession. It passes that session to asynchronous loads, and CheckSession discards callbacks
 * from older sessions. The avatar is the "thumb" entry from UserAvatarTextureManager, either
 * borrowed from a TextureCache or decoded into an owned texture. The fields texture, uaTexture and
 * textureType track that ownership for ReleaseThumbnail.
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
	public class AvatarThumbnailController : MonoBehaviour
	{

		/// <summary>
		/// Prefab loaded by the first Create call and reused afterwards.
		/// </summary>
		private static AvatarThumbnailController original;

		[SerializeField]
		private RawImage image;

		[SerializeField]
		private LikeLevelIconController likeLevelIconController;

		public RawImage Image { get { return image; } }

		/// <summary>
		/// <c>null</c> の場合、一時的にバッファして破棄を行う。
		/// </summary>
		public TextureCache TextureCache
		{
			get;
			private set;
		}

		/// <summary>
		/// Url and texture currently shown; textureType decides whether ReleaseThumbnail returns
		/// the texture to the cache, destroys it or only drops it.
		/// </summary>
		private UserAvatarTexture uaTexture;
		private Texture texture;
		private TextureType textureType;

		/// <summary>
		/// Token of the current load; results from any other session object are ignored.
		/// </summary>
		private GameObject loadingSession;

		void OnDisable()
		{
			// A destroyed session compares equal to null in Unity, so pending callbacks stop after
			// disabling.
			if (loadingSession != null)
			{
				Destroy(loadingSession);
			}
		}

		/// <summary>
		/// 読み込みを行う。
		/// </summary>
		/// <param name="profile">ユーザープロフィール</param>
		/// <param name="thumb">アバターテクスチャ</param>
		/// <param name="session"></param>
		public void Load(UserProfile profile, UserAvatarTexture thumb, GameObject session = null)
		{
			Hide();

			var userAccountId = profile.userAccountId;
			// A session equal to the current one is kept; otherwise the pending session is
			// destroyed and replaced.
			var o = StartSession(session, userAccountId);

			LoadUserAvatarImage(o, userAccountId, thumb);
			SetLikeLevel(profile.GetCurrendLikeLevelModelForDisplay());
		}

		/// <summary>
		/// 読み込みを行う。
		/// </summary>
		/// <param name="otherUserInformation">他ユーザー情報モデル</param>
		/// <param name="session"></param>
		public void Load(OtherUserInformation otherUserInformation, GameObject session = null)
		{
			Hide();

			var userAccountId = otherUserInformation.userProfile.userAccountId;
			var o = StartSession(session, userAccountId);

			LoadUserAvatarImage(o, userAccountId, otherUserInformation.userAvatarImage);
			LoadLikeLevelIcon(o, otherUserInformation);
		}

		public void LoadLikeLevelIcon(long userAccountId, GameObject session = null)
		{
			// Without a matching session, this replaces the current session, so a pending avatar
			// load for the previous session stops.
			var localSession = StartSession(session, userAccountId);

			OtherUserDataManager.Instance.Get(userAccountId, (otherUserInformation) =>
			{
				if (!CheckSession(localSession))
				{
					return;
				}
				LoadLikeLevelIcon(localSession, otherUserInformation);
			}, (err) =>
			{
				Debug.LogError(err);
			});
		}

		#region SetAvatarImage

		/// <summary>
		/// テキスチャからサムネイルを設定する。
		/// </summary>
		/// <param name="texture">アバターサムネイルテクスチャ</param>
		public void SetAvatarThumbnailImage(Texture texture)
		{
			OnTextureLoaded(texture, TextureType.External);
		}

		public void SetLikeLevel(LikeLevelModel likeLevelModel)
		{
			this.likeLevelIconController.LoadLikeLevelIcon(likeLevelModel);
			RectTransform likeLevelIconRectTransform = this.likeLevelIconController.GetComponent<RectTransform>();
			RectTransform rect = this.GetComponent<RectTransform>();
			// Icon offset and scale follow the shorter side. For a 200 by 300 rect, size is 200,
			// the icon sits at (-40, 40) and is scaled to 0.8; at size 1024 it is scaled to
			// 1024/512 = 2.
			float size = Mathf.Min(rect.rect.width, rect.rect.height);

			var iconPosition = new Vector3(-size / 5, size / 5, 0);
			likeLevelIconRectTransform.localPosition = iconPosition;

			//iconサイズは 円の prefab が元画像サイズなので, そこからの 調整.(huge アバターだけ特別にサイズ調整.)
			if (size < 410f) {
				likeLevelIconRectTransform.localScale = new Vector3((float)0.8, (float)0.8, 1);
			} else {
				// From 410 upward the scale is size/512, so 410 gives about 0.8, close to the
				// fixed value used below it.
				likeLevelIconRectTransform.localScale = new Vector3(size / 512f, size / 512f, 1);
			}
		}
		#endregion

		/// <summary>
		/// ユーザーアバター画像を取得して読み込む
		/// </summary>
		/// <param name="session">セッション</param>
		/// <param name="userAccountId"></param>
		/// <param name="thumb">アバターテクスチャ</param>
		private void LoadUserAvatarImage(GameObject session, long userAccountId, UserAvatarTexture thumb = null)
		{
			if (thumb != null)
			{
				// Textures passed by the caller are stored first, so the lookup can return them.
				UserAvatarTextureManager.Instance.Put(userAccountId, thumb);
			}

			UserAvatarTextureManager.Instance.Get(userAccountId, userAvatarTextures =>
			{
				if (!CheckSession(session))
				{
					return;
				}
				UserAvatarTexture selectedUserAvatarTexture = null;
				// Only the first "thumb" entry is used; other keys are ignored.
				for (int i = 0; i < userAvatarTextures.Count; i++)
				{
					if (userAvatarTextures[i].GetKey() == "thumb")
					{
						selectedUserAvatarTexture = userAvatarTextures[i];
						break;
					}
				}
				if (selectedUserAvatarTexture == null)
				{
					// With no "thumb" entry, the session is destroyed and the image stays hidden.
					Abort(session);
					return;
				}

				SetAvatarImage(session, selectedUserAvatarTexture);
			}, error =>
			{
				Debug.LogError("UserAvatarTextureManager.Instance.Get(" + userAccountId + ") failed");
				Debug.LogError(error);
			});
		}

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
		/// <param name="textureType">テクスチャ生成元</param>
		private void OnTextureLoaded(Texture texture, TextureType textureType)
		{
			if (texture == null)
			{
				ReleaseThumbnail(false);
				// Disables only the RawImage component, leaving its GameObject active.
				image.enabled = false;
				return;
			}


			// True keeps a previous Generated texture alive, because SetAvatarImage may have
			// refilled it.
			ReleaseThumbnail(textureType == TextureType.Generated);

			image.texture = texture;
			image.enabled = true;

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
			// Same url as the texture already shown: it only needs to be made visible again after
			// Hide.
			if (uaTexture != null && thumbnail.url == uaTexture.url)
			{
				// 同じURLであれば、手続きをスキップする。
				image.enabled = true;
				return;
			}

			if (TextureCache != null)
			{
				TextureCache.Get(session, thumbnail.url, (tex) =>
				{
					if (!CheckSession(session))
					{
						// A stale result is returned to the cache so the reference is not kept.
						TextureCache.Release(thumbnail.url);
						return;
					}

					OnTextureLoaded(tex, TextureType.Cached);

					uaTexture = thumbnail;
				});
			}
			else
			{
				thumbnail.Load((bytes) =>
				{
					if (!CheckSession(session))
					{
						return;
					}

					// Keeps a previously generated texture so LoadImage can refill it; LoadImage
					// replaces the constructor's size.
					ReleaseThumbnail(true);
					var tex = texture as Texture2D;
					if(tex == null)
					{
						tex = new Texture2D(512, 512, TextureFormat.ARGB32, false);
					}
					tex.LoadImage(bytes);

					OnTextureLoaded(tex, TextureType.Generated);

					uaTexture = thumbnail;
				}, error =>
				{
					Debug.LogError("cannot load texture:" + thumbnail.url);
					Debug.LogError(error);
				});
			}
		}

		/// <summary>
		/// 好感度アイコンロード
		/// </summary>
		private void LoadLikeLevelIcon(GameObject session, OtherUserInformation otherUserInformation)
		{
			SetLikeLevel(otherUserInformation.GetCurrentLikeLevel());
		}

		/// <summary>
		/// 一旦非表示にする。
		/// </summary>
		private void Hide()
		{
			image.enabled = false;
			likeLevelIconController.SetVisibility(false);
		}

		/// <summary>
		/// Cached entries are always cleared, and released to the cache when one is set; isForGen
		/// true keeps a Generated texture.
		/// </summary>
		private void ReleaseThumbnail(bool isForGen)
		{
			switch (textureType)
			{
				case TextureType.Cached:
					if (TextureCache != null && uaTexture != null && texture != null)
					{
						TextureCache.Release(uaTexture.url);
					}
					texture = null;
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

		/// <summary>
		/// 中断、関連するオブジェクトを破棄する。
		/// </summary>
		/// <param name="o">オブジェクト</param>
		private void Abort(GameObject o)
		{
			if (o != null)
			{
				Destroy(o);
			}
		}

		/// <summary>
		/// 処理を継続してよいかどうか判定
		/// </summary>
		/// <param name="o"></param>
		/// <returns></returns>
		private bool CheckSession(GameObject o)
		{
			// Proceeds only while o is the current session and this object still exists; otherwise
			// o is destroyed.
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

		/// <summary>
		/// セッションを生成する。
		/// </summary>
		/// <param name="inheritSession">セッションを継承するオブジェクト</param>
		/// <param name="userAccountId">ユーザーアカウントID</param>
		private GameObject StartSession(GameObject inheritSession, long userAccountId)
		{
			// A new session object is a child of this component and is destroyed with it.
			if (inheritSession == null ||
					inheritSession != loadingSession)
			{
				Abort(loadingSession);

				if (inheritSession == null)
				{
					inheritSession = new GameObject("AvatarThumbnail-Load:" + userAccountId);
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
		public static AvatarThumbnailController Create(Transform parent = null, TextureCache textureCache = null)
		{
			// Each call instantiates the shared prefab and gives the copy the cache passed in,
			// which may be null.
			if (original == null)
			{
				original = Resources.Load<AvatarThumbnailController>("Prefabs/Common/AvatarThumbnail");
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
