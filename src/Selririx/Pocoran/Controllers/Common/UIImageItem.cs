/*
 * Shows one image in either a sprite Image or a RawImage, loaded from an asset bundle, a URL, an
 * item's master data or a sprite given directly. Every load hides the images and creates a loader
 * GameObject that owns the pending subscription. When the image arrives, the code fills it, fires
 * refresh and calls OnDisable, which destroys the loader and sets isLoadCompleted. Starting a new
 * load destroys the previous loader, so an older result cannot land after it. refresh is throttled
 * and then nudges the transform to force a redraw.
 */
using System;
using System.Collections.Generic;
using Selririx.Framework;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controllers.Common {
    /// <summary>
    /// UI image item.
    /// </summary>
    public class UIImageItem : UIMonoBehaviour {
        public Image spriteImage;

        public RawImage rawImage;

        public List<Sprite> atlasImages;

        /// <summary>
        /// Holds the current load's subscription through AddTo; destroying this object disposes
        /// that subscription.
        /// </summary>
        private GameObject loader;

        /// <summary>
        /// Texture built from downloaded bytes; it is kept so the next URL load can destroy it,
        /// since a Texture2D created at runtime stays in memory until destroyed.
        /// </summary>
        private Texture2D urlTexture;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is load completed.
        /// </summary>
        /// <value><c>true</c> if this instance is load completed; otherwise, <c>false</c>.</value>
        public bool isLoadCompleted;

        /// <summary>
        /// Awake this instance.
        /// </summary>
        void Awake() {
            // Starts as not completed. The refresh subscription below fires only after 0.1 s with
            // no new refresh, so several images set in quick succession cause a single nudge.
            this.isLoadCompleted = false;
            //画像の再描画のイベント
            this.refresh.Throttle( System.TimeSpan.FromSeconds( 0.1 ) ).Subscribe( _=>{
                //座標をずらして、元に戻すことで、再描画を促す
                this.transform.localPosition = new Vector3( this.transform.localPosition.x + this.refreshMoveWidth , this.transform.localPosition.y );
                this.transform.localPosition = new Vector3( this.transform.localPosition.x - this.refreshMoveWidth , this.transform.localPosition.y );
            }).AddTo(this);
        }

        /// <summary>
        /// Raises the disable event.
        /// </summary>
        void OnDisable() {
            // Runs both when Unity disables the object and as the finishing step of the load
            // paths. Destroying the loader cancels any pending load, and the flag becomes true
            // whether the image arrived, failed or was skipped.
            if( this.loader != null ) {
                MonoBehaviour.Destroy( this.loader );
            }
            this.isLoadCompleted = true;
        }

        /// <summary>
        /// Raises the destroy event.
        /// </summary>
        void OnDestroy() {
            this.ReleaseImages();
        }

        /// <summary>
        /// Releases the images.
        /// </summary>
        public void ReleaseImages() {
            // Clears the shown sprite and texture, then nulls each atlas entry while keeping the
            // list's length.
            this.ReleaseSprites();
            //アトラス画像のプロパティ削除
            for( int i = 0; i < this.atlasImages.Count; i++ ) {
                atlasImages[i] = null;
            }
        }

        /// <summary>
        /// Releases the sprites.
        /// </summary>
        private void ReleaseSprites() {
            if( this.spriteImage != null ) {
                this.spriteImage.sprite = null;
            }

            if( this.rawImage != null ) {
                this.rawImage.texture = null;
            }
        }

        /// <summary>
        /// Offset, in local units, of the redraw nudge; the transform moves by it and then straight
        /// back.
        /// </summary>
        private float refreshMoveWidth = 0.1f;

        Subject<Graphic> refresh = new Subject<Graphic>();
        /// <summary>
        /// Loads from asset bundle.
        /// </summary>
        public void LoadFromAssetBundle(string filename, bool isSyncLoadIfPossible = false, Action callback = null) {
            this.ReleaseSprites();

            if (this.loader != null) {
                MonoBehaviour.Destroy(this.loader);
            }
            this.CreateLoader(filename);
            // Must come after CreateLoader, because its OnDisable call sets the flag back to true.
            this.isLoadCompleted = false;

            if (this.rawImage != null) {
                this.rawImage.enabled = false;
            }
            this.spriteImage.enabled = false;

            // The callback runs only if spriteImage still exists when the sprite arrives; both
            // success and error end in OnDisable.
            SingleAssetBundleManager.Instance.Load<Sprite>(filename, isSyncLoadIfPossible).Subscribe((image) => {
                if (this.spriteImage != null) {
                    this.spriteImage.sprite = image;
                    this.spriteImage.enabled = true;

                    refresh.OnNext(this.spriteImage);
                    if (callback != null){
                        callback();
                    }
                }
                this.OnDisable();
            }, (error) => {
                Debug.Log(error);
                this.OnDisable();
            }).AddTo(this.loader);
        }

        /// <summary>
        /// Loads from asset bundle.
        /// </summary>
        public void LoadFromAssetBundle(string assetBundleName, string filename) {
            this.ReleaseSprites();

            if( this.rawImage != null ) {
                this.rawImage.enabled = false;
            }
            this.CreateLoader( assetBundleName );
            this.spriteImage.enabled = false;

            // Takes the sprite named filename from the bundle once it has loaded, then finishes
            // the same way as the single-name overload.
            AssetBundleManager.Instance.Load( assetBundleName ).Subscribe( ( a ) => {
                var file = a.GetFile<Sprite>( filename );
                if( this.spriteImage != null ) {
                    this.spriteImage.sprite = file;
                    this.spriteImage.enabled = true;

                    this.refresh.OnNext(this.spriteImage);
                }
                this.OnDisable();
            } ).AddTo( this.loader );
        }

        /// <summary>
        /// Loads from URL.
        /// </summary>
        public void LoadFromUrl(string url) {
            this.ReleaseSprites();

            this.CreateLoader( url );
            if( this.spriteImage != null ) {
                this.spriteImage.enabled = false;
            }
            this.rawImage.enabled = false;
            
            // Sends the common API header built with argument 0; any previously downloaded texture
            // is destroyed before the new one replaces it.
            ObservableWWW.GetAndGetBytes( url , APIManager.CreateCommonHeader( 0 ) ).Subscribe( ( a ) => {
                if( this.urlTexture != null ) {
                    MonoBehaviour.Destroy( this.urlTexture );
                }
                // Creates a 0x0 ARGB32 texture with mipmaps; LoadImage resizes it to the decoded
                // image, and SetNativeSize then sizes the RawImage to match.
                var texture = new Texture2D( 0 , 0 , TextureFormat.ARGB32 , true );
                this.urlTexture = texture;
                texture.LoadImage( a );
                this.rawImage.enabled = true;
                rawImage.texture = texture;
                rawImage.SetNativeSize();
                this.OnDisable();

                this.refresh.OnNext(this.rawImage);
            } ).AddTo( this.loader );
        }

        /// <summary>
        /// Sets the sprite image.
        /// </summary>
        public void SetSpriteImage(Sprite image) {

            if( this.rawImage != null ) {
                this.rawImage.enabled = false;
            }

            this.spriteImage.sprite = image;
            this.spriteImage.enabled = true;
            this.refresh.OnNext(this.spriteImage);

            // Destroys the loader of any pending asset load, so that load cannot replace this
            // sprite later.
            this.OnDisable();
        }

        /// <summary>
        /// Loads from item master.
        /// </summary>
        public void LoadFromItemMaster(ItemModel data) {
            // Same as LoadDispFromItemMaster, with the loaded bundle name discarded.
            this.LoadDispFromItemMaster( data );
        }

        public string LoadDispFromItemMaster(long itemId) {
            var itemData = ServerMasterManager.Instance.GetItemModel(itemId);
            return this.LoadDispFromItemMaster(itemData);
        }
        /// <summary>
        /// Returns the bundle name it started loading, or null after hiding the image when no
        /// bundle exists. An item with bundle id abc loads abc_disp_png; if that is missing, ticket
        /// items fall back to the shared ticket bundle.
        /// </summary>
        public string LoadDispFromItemMaster(ItemModel data) {
            if (data != null && !string.IsNullOrEmpty(data.GetBundleId())) {
                string bundleId = data.GetBundleId() + "_disp_png";
                if(ServerMasterManager.Instance.HasAssetBundle(bundleId) ){
                    LoadFromAssetBundle(bundleId, false);
                    return bundleId;
                }else {
                    if( data.GetItemKind() == ItemModel.ItemKind.Ticket ) {
                        //チケットは共通のdispを使用
                        bundleId = "gacha_ticket_disp_png";
                        if( ServerMasterManager.Instance.HasAssetBundle( bundleId ) ){
                            LoadFromAssetBundle(bundleId, false);
                            return bundleId;
                        }else {
                            this.spriteImage.enabled = false;
                            OnDisable();
                        }
                    }else {
                        this.spriteImage.enabled = false;
                        OnDisable();
                    }
                }
            } else {
                this.spriteImage.enabled = false;
                OnDisable();
            }
            return null;
        }

        /// <summary>
        /// Tries the bundle id plus _bonus_png first, then a panel bundle chosen by item kind.
        /// Other kinds leave bundleId empty and, like a missing bundle, hide the image and mark
        /// loading finished.
        /// </summary>
        public void LoadLoginBonusDispFromItemMaster(ItemModel data) {
            if (!string.IsNullOrEmpty(data.bundleId)) {
                var bundleId = data.GetBundleId() + "_bonus_png";

                if( ServerMasterManager.Instance.HasAssetBundle( bundleId ) ){
                    LoadFromAssetBundle(data.bundleId + "_bonus_png", false);
                }else {
                    bundleId = string.Empty;
                    switch( data.GetItemKind() ) {
                    case ItemModel.ItemKind.Avatar:
                        bundleId = "loginbonus_panel_ava_png";
                        break;
                    case ItemModel.ItemKind.Interior:
                        bundleId = "loginbonus_panel_interior_png";
                        break;
                    case ItemModel.ItemKind.Garden:
                        bundleId = "loginbonus_panel_niwa_png";
                        break;
                    case ItemModel.ItemKind.Ticket:
                        bundleId = "loginbonus_panel_ticket_png";
                        break;
                    default:                        
                        break;
                    }

                    if( !string.IsNullOrEmpty( bundleId ) && ServerMasterManager.Instance.HasAssetBundle( bundleId ) ){
                        LoadFromAssetBundle(bundleId, false);
                    }else {
                        this.spriteImage.enabled = false;
                        OnDisable();
                    }
                }
            } else {
                this.spriteImage.enabled = false;
                OnDisable();
            }
        }

        /// <summary>
        /// Resolves the id through ServerMasterManager and delegates to the ItemModel overload.
        /// </summary>
        public void LoadLoginBonusDispFromItemMaster(long itemId) {
            var item = ServerMasterManager.Instance.GetItemModel(itemId);
            this.LoadLoginBonusDispFromItemMaster(item);
        }

        /// <summary>
        /// Calls OnDisable first, which destroys any previous loader and marks completion; the new
        /// object's name only labels it with the file being loaded.
        /// </summary>
        private void CreateLoader(string fileName) {
            OnDisable();
            this.loader = new GameObject( "Loading:" + fileName );
        }
    }
}
