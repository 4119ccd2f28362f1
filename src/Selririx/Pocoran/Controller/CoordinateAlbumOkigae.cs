/*
 * Applies an album's outfit to the player after the user confirms it. Instance loads one copy from
 * a Resources prefab on first use. StartOkigae fetches the album detail, then shows a confirmation
 * popup when every item is owned and a notice otherwise. On OK it saves the profile manekin's
 * texture state, dresses the player manekin in the outfit, refreshes the album popup and the
 * header thumbnail, then calls FinishOkigae. Only a fully successful run records the album in
 * outfitAlbumIdRec and runs the completion action, and okigaeBusy blocks new starts from OK until
 * the run ends.
 */
namespace Selririx.Pocoran.Controller {
    using Selririx.Framework;
    using Selririx.Pocoran.Brains;
    using Selririx.Pocoran.Controllers.Common;
    using Selririx.Pocoran.Dao;
    using Selririx.Pocoran.Manager;
    using Selririx.Pocoran.Managers;
    using Selririx.Pocoran.Model;
    using Selririx.Pocoran.Models;
    using Selririx.Pocoran.Utils;
    using UnityEngine;

    public class CoordinateAlbumOkigae : MonoBehaviour {

        #region インスペクタイベント
        [SerializeField]
        string OkigaeMessage = "このコーデに着替えますか？";
        [SerializeField]
        string notOwnedMessage = "見つからないアイテムがあります";
        #endregion

        #region インスペクタ以外
        /// <summary>ユーザーに着せ直し時に設定しようたする着せ替えデータ</summary>
        private UserOutfit outfitOkigae;
        /// <summary>着せ替えアルバムID</summary>
        private long outfitAlbumId;
        /// <summary>着替え中を制御</summary>
        bool okigaeBusy;
        /// <summary>着替えが完了した後に実行</summary>
        private System.Action onCompleteAction;
        #endregion

        #region static
        /// <summary>
        /// Album id of the last outfit applied successfully; CoordinateAlbumListItemDetailBase
        /// disables the change button for it. It is 0 until a change succeeds.
        /// </summary>
        public static long outfitAlbumIdRec;
        #endregion

        #region プロパティ
        /// <summary>
        /// Created lazily by Instance and cleared by Destroy.
        /// </summary>
        static CoordinateAlbumOkigae inst;

        public static CoordinateAlbumOkigae Instance
        {
            get {
                if (inst == null) {
                    inst = Instantiate(Resources.Load<CoordinateAlbumOkigae>("Prefabs/Common/CoordinateAlbumOkigae"));
                }
                return inst;
            }
        }

        public static bool IsBusyOkigae()
        {
            // Reads the field without creating an instance, so it returns false when none exists.
            if (inst != null) {
                return inst.IsBusy();
            }
            return false;
        }

        public static void Destroy()
        {
            if (inst != null) {
                GameObject.Destroy(inst.gameObject);
                inst = null;
            }
        }
        #endregion

        #region 着替え開始
        /// <summary>
        /// Replaces any earlier pending completion action. When the detail is stored locally, the
        /// popup opens before this method returns.
        /// </summary>
        public void StartOkigae(long outfit_album_id, System.Action on_complete)
        {
            if (this.IsBusy()) {
                return;
            }
            this.onCompleteAction = on_complete;
            CoordinateAlbumProfile.GetAlbumDetail(outfit_album_id, this.OpenOkigaePopup);
        }

        /// <summary>
        /// Looks up each item's itemId in the owned fashion item list and stops at the first one
        /// missing. An outfit with no items counts as owned.
        /// </summary>
        public static bool CheckOwned(UserOutfit outfit)
        {
            var list = ApplicationMonoBehaviour<UserDataManager>.Instance.GetFashionItem(false);
            int num = outfit.items.Count;
            bool flag = true;
            for (int i = 0; i < num; i++) {
                UserOutfitData item = outfit.items[i];
                OwnedFashionItem ownedFashionItem = list.Find((OwnedFashionItem dt) => {
                    return dt.itemId == item.itemId;
                });
                if (ownedFashionItem == null) {
                    flag = false;
                    break;
                }
            }
            return flag;
        }

        void OpenOkigaePopup(OutfitAlbumDetialResponse resp)
        {
            // Skipped while an earlier OK is still being applied.
            if (this.IsBusy()) {
                return;
            }
            // 初期化で、現在の着せ替え内容を取得して、ポップアップを表示する
            this.outfitOkigae = resp.outfit;
            this.outfitOkigae.items = resp.outfit.items;
            this.outfitAlbumId = resp.outfitAlbumId;

            // Apart from OK on the confirmation popup, every callback given to these popups is
            // FinishOkigae(), so the completion action does not run for them.
            if (CheckOwned(this.outfitOkigae)){
                SingletonMonoBehaviour<PopupManager>.Instance.CreateBasicPopup(this.OkigaeMessage, this.FinishOkigae
                    , new BasicPopup.ButtonInfo(BasicPopup.ButtonType.CANCEL, this.FinishOkigae, true)
                    , new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK, this.OkOkigae, true));
            }
            else {
                SingletonMonoBehaviour<PopupManager>.Instance.CreateBasicPopup(this.notOwnedMessage, this.FinishOkigae
                    , new BasicPopup.ButtonInfo(BasicPopup.ButtonType.OK, this.FinishOkigae, true));
            }
        }
        void OkOkigae()
        {
            // Busy from here until one of the FinishOkigae calls below, which every success and
            // error path reaches.
            okigaeBusy = true;
            var texCon = ApplicationMonoBehaviour<ManekinManager>.Instance.profileManekin.TextureController;
            // The player is dressed only after the save succeeds, and all stored
            // OutfitAlbumResponse rows are then deleted. A save error ends the run without
            // completion.
            texCon.Save(() => {
                var manekin = ApplicationMonoBehaviour<ManekinManager>.Instance.player;
                this.SetupManekin(manekin);

                ApplicationMonoBehaviour<Rdb>.Instance.DeleteAll<OutfitAlbumResponse>();

            }, (error) => {
                Debug.LogError("SaveOkigae Save error");
                this.FinishOkigae(false);
            }, null, this.outfitAlbumId);
        }
        /// <summary>
        /// Gives the player manekin a texture from a newly created cache entry, then loads the
        /// chosen outfit onto it through InitPlayer.
        /// </summary>
        private void SetupManekin(ManekinController manekin)
        {
            // マネキン・アバター情報側を差し替える
            ManekinTextureCacheData cache = ManekinTextureCache.Instance.CreateCache32(false);
            cache.Release();
            manekin.TextureController.ManekinTexture = cache.tex;

            manekin.TextureController.InitPlayer(this.outfitOkigae, () => {
                //  う.該当の着せ替えのサムネを変更
                var ctlr = FindObjectOfType<CoordinateAlbumPopupController>();
                if (ctlr != null) {
                    ctlr.UpdateAlbumModelDate(this.outfitAlbumId, ApplicationMonoBehaviour<DateTimeManager>.Instance.GetManagedTime());
                    ctlr.SortCurrent(CoordinateAlbumModelComparer.SortType.Date);
                }
                // Header部分のサムネイルを変更する
                this.UpdateAvatarThumbnail();
            }, (er) => {
                Debug.LogError("SetupManekin LoadPlayerAvaterTexture error");
                this.FinishOkigae(false);
            });


        }

        /// <summary>
        /// ヘッダーにあるアバターのサムネイルを変更する
        /// </summary>
        private void UpdateAvatarThumbnail()
        {
            // Without a header the change ends as not completed, even though the player's outfit
            // has already been replaced.
            var header = FindObjectOfType<CoordinateAlbumHeaderController>();
            if (header != null) {
                // サーバーへ接続して、変更した情報を取得する
                ApplicationMonoBehaviour<UserAvatarTextureManager>.Instance.Get(
                    ApplicationMonoBehaviour<UserAvatarTextureManager>.Instance.UserId,
                    (texs) => {
                        //maskedThumbが該当のサムネイル
                        var data = texs.Find(dt => {
                            return dt.GetKey() == "maskedThumb";
                        });
                        data.Load((bin) => {
                            // LoadImage replaces the 0×0 size with the size of the decoded image.
                            Texture2D t = new Texture2D(0, 0, TextureFormat.ARGB32, false);
                            t.LoadImage(bin);
                            header.SetUserThumbnailTexture(t);

                            // Completion is reported only after the header shows the new
                            // thumbnail.
                            this.FinishOkigae(true);
                        }, (er) => {
                            this.FinishOkigae(false);
                        });
                    },
                    (error) => {
                        this.FinishOkigae(false);
                    }
                );
            } else {
                this.FinishOkigae(false);
            }
        }

        /// <summary>
        /// Parameterless overload that fits popup callbacks; it always reports the run as not
        /// completed.
        /// </summary>
        void FinishOkigae()
        {
            this.FinishOkigae(false);
        }
        void FinishOkigae(bool complete)
        {
            this.okigaeBusy = false;
            if (complete) {
                // Recorded only on success. The completion action runs once and is then cleared,
                // so it cannot run again until StartOkigae sets a new one.
                CoordinateAlbumOkigae.outfitAlbumIdRec = this.outfitAlbumId;
                if (this.onCompleteAction != null) {
                    this.onCompleteAction();
                    this.onCompleteAction = null;
                }
            }
        }

        public bool IsBusy()
        {
            return this.okigaeBusy;
        }
        #endregion
    }

}
