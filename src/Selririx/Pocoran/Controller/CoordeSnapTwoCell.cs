/*
 * Drives one cell of a ranked outfit-album list. Setup fills the name, like count, title, a
 * rank-based background, the like-level label and the like button, then starts a thumbnail reload.
 * Thumbnail loading and release run as coroutines coordinated by the loadTumbnail and
 * releaseTumbnail flags. IsBusy reports whether either is running or a copied like button is
 * waiting on its request. SetupCopy reuses this cell's album id, like flag and button, so Setup
 * must run on the cell first; a like pressed on the copy also updates the source cell and hides
 * its button.
 */
using System.Collections;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;
using UnityEngine;
using UnityEngine.UI;
using Selririx.Framework;
using System;
using UniRx;

namespace Selririx.Pocoran.Controller {
	public class CoordeSnapTwoCell : MonoBehaviour {

		public RawImage			imageAvatar;
		public UICommonButton	buttonAvatar;
		public Image			imageBg;
		public Texture[]		texBgArray;
		public Text				textName;
		public Text				textLv;
		public Text				textLikeCount;
		public Text				textTitle;
		public GameObject		nodeLike;
		public GameObject		rootHeader;
		public Image			imageLikeLevel;

		[SerializeField]
		private	LikeButtonController	likeButton;
		[SerializeField]
		private long					outfitAlbumId;
		[SerializeField]
		private Action							likedAction;
		[SerializeField]
		private bool							nonLiked;
		[SerializeField]
		private OutfitAlbumRanking		rankingData;
		private int						rankSelf;
		private bool					loadTumbnail;
		private bool					releaseTumbnail;
		private bool					likeButtonBusy;

		public int						stepBgRank = 10;
		public string					strLikeCountHead = "イイネを押された数：";
		public int						dispTumbCount = 10;

		private IDisposable disposeLikeLevel;

		public OutfitAlbumRanking RankingData {
			get { return rankingData; }
		}

		public int RankSelf {
			get { return rankSelf; }
		}

		public bool IsBusy() {
			return loadTumbnail || releaseTumbnail || likeButtonBusy;
		}

		public void Setup(OutfitAlbumRanking data, int rank) {
			textName.text = data.name;
			SetupLikeCount(data);
			textTitle.text = data.title;
			// Integer division groups ranks into background steps, clamped to the last texture:
			// with stepBgRank 10 and four textures, rank 25 gives 2, and rank 57 gives 5, which is
			// clamped to 3.
			SetupBg(Mathf.Clamp(rank / stepBgRank, 0, texBgArray.Length - 1));
			var non_liked	= data.IsNonLiked();
			// For the current user's own album the button is set up with nonLiked false, as for an
			// album already liked.
			if ( non_liked && data.userAccountId == UserSettings.GetId() ) {
				non_liked	= false;
			}
			SetupButton(data.outfitAlbumId, non_liked, data.SetStatusLiked);
			rankingData	= data;
			rankSelf	= rank;

			// Disposing the previous subscription stops a label load from an earlier Setup call
			// from overwriting this one.
			if (disposeLikeLevel != null) {
				disposeLikeLevel.Dispose();
				disposeLikeLevel = null;
			}

			// The label stays hidden until its sprite loads, and for good if neither lookup finds
			// a level.
			imageLikeLevel.enabled = false;
			var levelByCount = ServerMasterManager.Instance.GetLikeLevelByCount(data.weeklyLikeCount);
			var levelById = ServerMasterManager.Instance.GetLikeLevelById(data.likeLevelId);
			// The label uses whichever level has the higher id: stored level 2 against count level
			// 3 picks 3, and if only one lookup succeeds that one is used.
			if (levelById == null || (levelByCount != null && levelByCount.id > levelById.id)) {
				levelById = levelByCount;
			}
			if (levelById != null) {
				disposeLikeLevel = SingleAssetBundleManager.Instance.Load<Sprite>(levelById.LabelAssetBundleName, true)
					.Subscribe(sprite => {
						imageLikeLevel.sprite = sprite;
						imageLikeLevel.enabled = true;
					});
			}

			StartCoroutine(UpdateTumbnail());
		}

		private void SetupLikeCount(OutfitAlbumRanking data) {
			textLikeCount.text = strLikeCountHead + data.totalLikeCount;
		}

		private void SetupButton(long outfit_id, bool non_liked, Action liked_action) {
			outfitAlbumId	= outfit_id;
			nonLiked		= non_liked;
			likedAction		= liked_action;
			if ( likeButton == null ) {
				likeButton	= LikeButtonController.CreateLikeButton(nodeLike);
			}
			// On success the stored action runs before the count text is rebuilt from rankingData,
			// and the local flag is then cleared.
			likeButton.SetInfo(outfitAlbumId, nonLiked, null, (ex) => {
				if ( ex == null ) {
					likedAction();
					SetupLikeCount(rankingData);
					nonLiked	= false;
				}
			}, null, null);
			// The predicate allows opening the album profile only while no profile instance
			// exists.
			buttonAvatar.SetAction(btn => {
				CoordinateAlbumProfile.Create( outfitAlbumId, null, gameObject );
			}, () => CoordinateAlbumProfile.Instance == null);
		}

		private void SetupBg(int num) {
			// The modulo keeps SetupDebug's raw rank in range: with four textures, rank 6 uses
			// texture 2.
			Texture2D tex	= (Texture2D)texBgArray[num % texBgArray.Length];
			imageBg.sprite	= Sprite.Create(tex, new Rect(0, 0, tex.width,tex.height), Vector2.zero);
		}

		public void SetupCopy(CoordeSnapTwoCell source) {
			// Only a still-unliked album whose source button is idle gets a working copy;
			// otherwise this cell's button is hidden.
			if ( nonLiked && !source.likeButton.IsWorking() ) {
				// A success updates the source's action, flag and count text, then this cell's,
				// and hides the source's button; likeButtonBusy spans the request from its start
				// callback to its end, success or failure.
				likeButton.SetInfo(outfitAlbumId, nonLiked, null, (ex) => {
					if ( ex == null ) {
						source.likedAction();
						source.nonLiked	= false;
						source.SetupLikeCount(source.RankingData);
						nonLiked = false;
						SetupLikeCount(source.RankingData);
						source.likeButton.HideLikeButton();
					}
					likeButtonBusy	= false;
				}, () => likeButtonBusy = true, null);
			}
			else {
				likeButton.gameObject.SetActive(false);
			}
		}

		public void SetupDebug(int rank) {
			SetupBg(rank);
		}

		private void LoadThumbnail(string url) {
			loadTumbnail	= true;
			// FirstOrDefault takes the single response; on error the loading flag is cleared so a
			// later update can load again.
			ObservableWWW.GetAndGetBytes(url, null, null).FirstOrDefault().Subscribe(bin => {
				// The 0x0 texture is resized by LoadImage to the decoded image.
				Texture2D tex	= new Texture2D(0, 0, TextureFormat.RGBA32, false);
				tex.LoadImage(bin);
				imageAvatar.texture	= tex;
				imageAvatar.enabled	= true;
			}, error => {
				loadTumbnail	= false;
				Debug.LogError("GetAndGetBytes error. specifiedOutfitAlbum.url = " + url);
			});
		}

		/// <summary>
		/// With nothing loading and no image shown it loads directly; if a load is flagged, it
		/// releases the current texture, waits until the release finishes, then loads the current
		/// URL.
		/// </summary>
		private IEnumerator UpdateTumbnail() {
			if ( loadTumbnail == false && imageAvatar.enabled == false ) {
				LoadThumbnail(rankingData.url);
			}
			else if ( loadTumbnail == true ) {
				if ( releaseTumbnail == false ) {
					StartCoroutine(ReleaseTumbnail());
				}
				while ( releaseTumbnail == true ) {
					yield return null;
				}
				LoadThumbnail(rankingData.url);
			}
		}

		/// <summary>
		/// The early exit keeps two releases from running at once; it waits while a load is flagged
		/// but its image is not yet shown, then hides and destroys the texture and clears the
		/// loading flag.
		/// </summary>
		private IEnumerator ReleaseTumbnail() {
			if(releaseTumbnail) yield break;

			releaseTumbnail = true;
			if ( loadTumbnail == true ) {
				while ( loadTumbnail == true && imageAvatar.enabled == false ) yield return null;
			}
			if ( releaseTumbnail == true ) {
				imageAvatar.enabled = false;
				UnityEngine.Object.Destroy(imageAvatar.texture);
				imageAvatar.texture = null;
				loadTumbnail		= false;
				yield return null;
			}
			releaseTumbnail = false;
		}
	}

}
