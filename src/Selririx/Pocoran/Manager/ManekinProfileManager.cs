//-------------------------------------------
// ManekinProfileManager.cs
// Profileシステム内のマネキンを管理
//-------------------------------------------
using UnityEngine;
using System.Collections;
using Selririx.Pocoran.Controller;
using System;
using Selririx.Framework;
using Selririx.Pocoran.Dao;
using UniRx;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Managers;

namespace Selririx.Pocoran.Manager {
	/// <summary>
	/// Singleton that hands out ManekinProfileController instances wired to the overlap camera and
	/// tracks whether the player's compressed avatar texture has been checked.
	/// </summary>
	public class ManekinProfileManager : SingletonMonoBehaviour<ManekinProfileManager> {
		//*******************************************
		// 変数
		//*******************************************
        /// <summary>
        /// マネキン用のカメラ
        /// </summary>
        private Camera overlapCamera;

		// 一時処理オブジェクト
		private GameObject userAvatarTextureCheckDaoObj;

		//*******************************************
		// プロパティ
		//*******************************************
		public bool isPlayerCompressTextureLoaded { get; set; }

		//*******************************************
		// メソッド
		//*******************************************
		protected override void Awake() {
			base.Awake();

            this.gameObject.layer = LayerMask.NameToLayer("Overlap");
            // Uses the camera that renders the Overlap layer, falling back to the main camera.
            this.overlapCamera = CanvasCameraFinder.FindCamera(this.gameObject.layer);
            if (this.overlapCamera == null) {
                this.overlapCamera = Camera.main;
            }
		}

		/// <summary>
		/// ManekinProfileControllerを生成する
		/// </summary>
		public void GetManekinProfileController(Action<ManekinProfileController> callback, bool others = true) {
			StartCoroutine(InnerGetManekinProfileController(callback, others));
		}
		/// <summary>
		/// Waits until ManekinManager's profile mannequin is ready, then creates a controller, sets
		/// its camera and loads a mannequin; the callback gets the controller even when
		/// LoadManekinController returned false.
		/// </summary>
		private IEnumerator InnerGetManekinProfileController(Action<ManekinProfileController> callback, bool others = true) {
			if (!ManekinManager.Instance.IsProfileManekinInit()) {
				yield return new WaitWhile(() => {
					return !ManekinManager.Instance.IsProfileManekinInit();
				});
			}
			var controller = new GameObject("ManekinProfileController").AddComponent<ManekinProfileController>();
			controller.SetCamera(this.overlapCamera);
			controller.LoadManekinController(others);
			callback(controller);
		}

		/// <summary>
		/// プレイヤーアバター用テクスチャのチェック
		/// </summary>
		public void PreCheckPlayerCompressTextureLoaded() {
			// Success and error both set the flag, so it means the check finished rather than
			// succeeded.
			System.Action check_texture = () => {
				this.isPlayerCompressTextureLoaded = true;
			};
			this.CheckPlayerCompressTextureLoaded(check_texture, check_texture);
		}
		public void CheckPlayerCompressTextureLoaded(System.Action onChecked, System.Action onError) {
			// The subscription is bound to a holder object that survives scene loads and is
			// destroyed when either result arrives.
			this.userAvatarTextureCheckDaoObj = new GameObject("UserAvatarTextureDao");
			DontDestroyOnLoad(this.userAvatarTextureCheckDaoObj);
			System.Action endProcess = () => {
				Destroy(this.userAvatarTextureCheckDaoObj);
				this.userAvatarTextureCheckDaoObj = null;
			};

			var userAvatarTextureDao = new UserAvatarTextureDao();
			userAvatarTextureDao.CheckCompressFinishedAsObservable(true).Subscribe(
				userAvatarTextureList => {
					onChecked.Call ();
					endProcess();
				},
				err => {
					onError.Call();
					endProcess();
				}
			).AddTo(this.userAvatarTextureCheckDaoObj);
		}
	}
}
