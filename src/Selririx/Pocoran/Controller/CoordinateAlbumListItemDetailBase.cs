/*
 * Loads an outfit album's detail from the local database or, when it is not stored there, through
 * OutfitAlbumDetailDao. Each fetched response is written back locally, so later requests for the
 * same album need no API call. A response is stored as an image row, an avatar row, one row per
 * outfit item with its layers joined into a comma string, and an album row listing the items'
 * owned ids; UserOutfitMake joins these back together. Instances clone a list item's UI, borrow a
 * manekin from ManekinProfileManager, then download and show the album, with downloadWait marking
 * the time in between.
 */
namespace Selririx.Pocoran.Controller {
    using System.Collections.Generic;
    using System.Linq;
    using Selririx.Framework;
    using Selririx.Pocoran.Controllers.Common;
    using Selririx.Pocoran.Dao;
    using Selririx.Pocoran.Manager;
    using Selririx.Pocoran.Model;
    using Selririx.Pocoran.Models;
    using Selririx.Pocoran.Util;
    using Selririx.Pocoran.Utils;
    using UnityEngine;

    using CoordinateAlbumDetailCache = CoordinateAlbumListItemDetailBase;

    /// <summary>
    /// CoordinateAlbumProfile builds on this: it calls SetupPartObject and then SetupManekin, which
    /// leads into Download.
    /// </summary>
    public class CoordinateAlbumListItemDetailBase : UIMonoBehaviour
    {
        #region Define
        /// <summary>
        /// GetAlbumDetail appends every response fetched through the API here, and ClearAlbumDetail
        /// empties it. Being static, it is shared by all instances.
        /// </summary>
        private static List<OutfitAlbumDetialResponse> listOutfit = new List<OutfitAlbumDetialResponse>();
        #endregion

        #region Static Public
        /// <summary>
        /// Api経由でアルバム詳細を取得する
        /// ローカル(SQLite)にあれば、Api利用せずに返す
        /// </summary>
        public static OutfitAlbumDetialResponse GetAlbumDetail(
            long outfit_album_id,
            System.Action<OutfitAlbumDetialResponse> action = null,
            System.Action<System.Exception> action_error = null,
            System.Action action_comp = null)
        {
            // Returns the stored detail when one is found. Otherwise it starts a request and
            // returns null, so callers must take the fetched result from action. On a stored hit
            // only action runs; action_error and action_comp are not invoked.
            var resp = OutfitDetailFromSqlite(outfit_album_id);
            Debug.LogWarning("GetAlbumDetail");
            if (resp == null) {
                //api経由でアルバム詳細を取得する
                OutfitAlbumDetailDao dao = new OutfitAlbumDetailDao();
                dao.Execute(
                    outfit_album_id,
                    res => {
                        // The response is stored locally before it is handed to action.
                        listOutfit.Add(res);
                        PutinSqlite(res);

                        if (action != null) {
                            action.Invoke(res);
                        }
                    },
                    e => {
                        Debug.LogError("OutfitAlbumDetailDao Error");
                        if (action_error != null) {
                            action_error.Invoke(e);
                        }
                    },
                    () => {
                        if (action_comp != null) {
                            action_comp.Invoke();
                        }
                    }
                );
            } else {
                if (action != null) {
                    action.Invoke(resp);
                }
            }
            return resp;
        }

        public static void ClearAlbumDetail()
        {
            listOutfit.Clear();
        }

        /// <summary>
        /// Rebuilds a response from two stored rows matched by album id: the compressed image and
        /// the album's comma-joined owned item ids. Both must exist or null is returned, which
        /// makes GetAlbumDetail fall back to the API. Each lookup reads every stored row of its
        /// type and keeps the first one that matches.
        /// </summary>
        private static OutfitAlbumDetialResponse OutfitDetailFromSqlite(long albumId)
        {
            var db = ApplicationMonoBehaviour<Rdb>.Instance;
            var resp = new OutfitAlbumDetialResponse();

            var image = db.GetDataSync<OutfitAlbumDetialResponse.UserOutfitImage>(null).FirstOrDefault(x => x.outfitAlbumId == albumId);
            var detail = db.GetDataSync<UserOutfitDataForAlbum>(null).FirstOrDefault(x => x.albumId == albumId);
            if (image == null || detail == null) {
                return null;
            }
            resp.compressedImage = image;
            // The outfit's items come from the per-item rows written by UserOutfitDataToSqlite,
            // found through the stored id list.
            resp.outfit = UserOutfitMake(albumId, detail.ownedIdentifiedItemIds);
            resp.outfitAlbumId = albumId;

            return resp;
        }

        private static void PutinSqlite(OutfitAlbumDetialResponse res)
        {
            var db = ApplicationMonoBehaviour<Rdb>.Instance;
            // The image row gets the album id only through this copy. OutfitDetailFromSqlite finds
            // the image by that field, so this must happen before the image is registered.
            res.compressedImage.outfitAlbumId = res.outfitAlbumId;
            db.RegistrationDataAtLocalDB(res, false);
            db.RegistrationDataAtLocalDB(res.compressedImage, false);

            UserOutfitForSqlite wOutfit = new UserOutfitForSqlite();
            wOutfit.avatarId = res.outfit.avatarId;
            wOutfit.outfitAlbumId = res.outfitAlbumId;
            db.RegistrationDataAtLocalDB(wOutfit, true);

            // Writes the item rows and the album's id list. Without them OutfitDetailFromSqlite
            // returns null for this album even though its image is stored.
            UserOutfitDataToSqlite(res.outfit, res.outfitAlbumId);
        }

        /// <summary>
        /// Writes one row per outfit item and one album row. Ids are joined with commas and no
        /// spaces: items owning ids 11, 22 and 33 give ownedIds "11,22,33", and an item with layers
        /// 5 and 7 gets layerIds "5,7". An outfit with no items stores an empty id list.
        /// </summary>
        private static void UserOutfitDataToSqlite(UserOutfit outfitData, long outfitAlbumId)
        {
            var db = ApplicationMonoBehaviour<Rdb>.Instance;
            UserOutfitDataForAlbum wAlbum = new UserOutfitDataForAlbum();

            //着せ替え
            int dressCount = outfitData.items.Count;
            string ownedIds = string.Empty;

            for (int i = 0; i < dressCount; i++) {
                UserOutfitData item = outfitData.items[i];
                string layerIds = string.Empty;
                ownedIds += (i == 0) ? "" + item.ownedIdentifiedItemId : "," + item.ownedIdentifiedItemId;

                //レイヤー
                var layersCount = item.layers.Count;
                for (int j = 0; j < layersCount; j++) {
                    long id = item.layers[j];
                    layerIds += (j == 0) ? "" + id : "," + id;
                    item.avatarId = outfitData.avatarId;
                }
                item.layerIds = layerIds;

                // Each item row is written after its layerIds string is set, because
                // UserOutfitMake rebuilds the layers only from that string.
                db.RegistrationDataAtLocalDB(item, true);
            }

            wAlbum.albumId = outfitAlbumId;
            wAlbum.ownedIdentifiedItemIds = ownedIds;
            db.RegistrationDataAtLocalDB(wAlbum, true);
        }

        //Json情報を元にMake
        public static Selririx.Pocoran.Models.UserOutfit UserOutfitMake(long albumId, string ids)
        {
            // Reverses UserOutfitDataToSqlite. It splits the comma list and selects every stored
            // item row whose owned id, as text, equals one of the entries; albumId takes no part
            // in the lookup. It then parses each row's layerIds back into its layers list. Rows
            // keep their stored order, not the order in ids, and avatarId ends as that of the last
            // row.
            var db = ApplicationMonoBehaviour<Rdb>.Instance;
            Selririx.Pocoran.Models.UserOutfit data = new Selririx.Pocoran.Models.UserOutfit();

            var ownedIds = ids.Split(',');

            var datas = db.GetDataSync<UserOutfitData>(null).Where(x => ownedIds.Contains(x.ownedIdentifiedItemId.ToString())).ToList();
            for (int i = 0, n = datas.Count; i < n; i++) {
                var tempList = new List<long>();
                var layStrs = datas[i].layerIds.Split(',');

                for (int j = 0, l = layStrs.Length; j < l; j++) {
                    long id;
                    // An entry that does not parse leaves id at 0, and that 0 is still added to
                    // the list.
                    var ret = long.TryParse(layStrs[j], out id);
                    tempList.Add(id);
                }
                data.avatarId = datas[i].avatarId;
                datas[i].layers = tempList;
            }
            data.items = datas;


            return data;
        }

        #endregion

        #region インスペクタ参照
        /// <summary>
        /// Position handed to ShowManekin once the detail has downloaded; CoordinateAlbumProfile
        /// adds an offset to it for snap views.
        /// </summary>
        [SerializeField]
        public Vector3 posManekin;
        /// <summary>
        /// posAvatarTex and sizeAvatarTex are applied to the cloned item's Avatar image in
        /// SetupPartObject.
        /// </summary>
        [SerializeField]
        public Vector2 posAvatarTex;
        public Vector2 sizeAvatarTex = new Vector2(700, 700);
        /// <summary>
        /// Becomes the cloned item's anchorMin in SetupPartObject.
        /// </summary>
        public Vector2 minAnchorPart = new Vector2(0, 0.64f);
        #endregion

        #region インスペクタ以外
        protected GameObject albumPart;
        protected RectTransform avatarRect;
        /// <summary>
        /// Set only when ManekinProfileManager delivers a controller in SetupManekin and null
        /// before that, so Release and Download depend on that callback having run.
        /// </summary>
        protected ManekinProfileController manekinProfile;
        /// <summary>
        /// coordinateUIPart is the clone's UI component and sourceCoordinateUIPart the one on the
        /// original. The clone's stays null when no part was given, and Download then skips the
        /// button update.
        /// </summary>
        protected CoordinateListItemUIPart coordinateUIPart;
        protected CoordinateListItemUIPart sourceCoordinateUIPart;
        /// <summary>
        /// 着せ替え用のダウンロード待ち
        /// 非同期ダウンロード待ちする必要がある場手を想定し、共通化しておく
        /// </summary>
        protected bool downloadWait;
        #endregion

        #region ライフイベント
        void OnDisable()
        {
            // Disabling the object hands the borrowed manekin back.
            Release();
        }
        #endregion

        #region 機能
        public void Release()
        {
            if (manekinProfile != null) {
                manekinProfile.ReturnManekin(true);
            }
        }

        /// <summary>
        /// True from the start of Download until its request succeeds, fails or completes.
        /// </summary>
        public virtual bool IsBusy()
        {
            return downloadWait;
        }

        protected void SetupPartObject(GameObject part, GameObject partParent)
        {
            // Without a part nothing is cloned, and albumPart, avatarRect and coordinateUIPart
            // keep their current values.
            if (part == null) {
                return;
            }

            // アルバムアイテムをコピーする
            this.albumPart = Instantiate(part) as GameObject;
            // With worldPositionStays false the clone keeps its local position, rotation and scale
            // under the new parent.
            this.albumPart.transform.SetParent(partParent.transform, false);

            // Rectの位置を変更
            var tRecAlbumpart = this.albumPart.GetComponent<RectTransform>();
            tRecAlbumpart.anchorMin = this.minAnchorPart;
            tRecAlbumpart.anchoredPosition = Vector2.zero;

            // アバター設定用のコンポーネントをコピー
            var copyAvatatPart = this.albumPart.GetComponentInChildren<CoordinateListItemAvatarPart>();
            var sourceAvatarPart = part.GetComponentInChildren<CoordinateListItemAvatarPart>();
            // Avatarのテクスチャを調整
            this.avatarRect = copyAvatatPart.transform.FindChild("Avatar").gameObject.GetComponent<RectTransform>();
            this.avatarRect.sizeDelta = this.sizeAvatarTex;
            this.avatarRect.anchoredPosition = this.posAvatarTex;
            // 各データ設定
            copyAvatatPart.BindCopy(sourceAvatarPart);

            // UIの設定もコピーする
            var copyUIPart= this.albumPart.GetComponentInChildren<CoordinateListItemUIPart>();
            var sourceUIPart = part.GetComponentInChildren<CoordinateListItemUIPart>();
            copyUIPart.BindCopy(sourceUIPart);
            this.coordinateUIPart = copyUIPart;
            this.sourceCoordinateUIPart = sourceUIPart;
        }

        /// <summary>
        /// 着せ替え用のマネキンを取得してセットアップする
        /// </summary>
        protected void SetupManekin(long outfit_album_id, GameObject parent, System.Action<OutfitAlbumDetialResponse> setEndCallback, string sortingLayerName = null, int sortingOrder = 0)
        {
            // The controller arrives by callback, so Download starts only once one is available.
            // The manekin stays hidden until the detail is downloaded and ShowManekin places it.
            // Sorting is applied only when a layer name is given, so a sortingOrder passed alone
            // is ignored.
            SingletonMonoBehaviour<ManekinProfileManager>.Instance.GetManekinProfileController((ctrl) => {
                //着せ替え用のマネキンが取得できた
                this.manekinProfile = ctrl;
                if (string.IsNullOrEmpty(sortingLayerName) == false) {
                    this.manekinProfile.manekinSortingLayerName = sortingLayerName;
                    this.manekinProfile.manekinSortingOrder = sortingOrder;
                }
                this.manekinProfile.HideManekin();

                Download(outfit_album_id, parent, setEndCallback);
            }, false);
        }
        /// <summary>
        /// Passed to ShowManekin: once the manekin is shown, the flat avatar image it replaces is
        /// hidden.
        /// </summary>
        private void SetupManekinShowEnd()
        {
            if (this.avatarRect != null) {
                this.avatarRect.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Apiを取得して着せ替えを設定する
        /// </summary>
        private void Download(long outfit_album_id, GameObject parent, System.Action<OutfitAlbumDetialResponse> setEndCallback)
        {
            // Set before the request because GetAlbumDetail can call back synchronously when the
            // detail is stored, clearing the flag before GetAlbumDetail returns.
            downloadWait = true;

            //AlbumDetailの情報を取得する為にAPI通信を実施する
            CoordinateAlbumDetailCache.GetAlbumDetail(
                outfit_album_id,
                res => {
                    //アバターテクスチャを取得
                    this.manekinProfile.SetAvatarUrl(res.compressedImage.url, res.outfit);
                    this.manekinProfile.ShowManekin(parent.transform, this.posManekin, this.SetupManekinShowEnd);

                    // UIを更新する.
                    if (this.coordinateUIPart != null) {
                        // The change button is enabled only when three checks pass: the album is
                        // not the one last applied through CoordinateAlbumOkigae, the player's
                        // outfit does not already match it according to CheckSameItem, and every
                        // item is owned. For example, when outfitAlbumIdRec is 42, album 42 always
                        // gets a disabled button.
                        var okigae = (CoordinateAlbumOkigae.outfitAlbumIdRec == outfit_album_id) ? false : true;
                        if (okigae == true) {
                            okigae = ApplicationMonoBehaviour<ManekinManager>.Instance.player.TextureController.outfit.CheckSameItem(res.outfit) ? false : true;
                        }
                        this.coordinateUIPart.SetupOkigaeButton(okigae && CoordinateAlbumOkigae.CheckOwned(res.outfit));
                    }

                    if (setEndCallback != null) {
                        setEndCallback(res);
                    }

                    // On a stored hit no completion callback follows, so the flag must also be
                    // cleared here.
                    downloadWait = false;
                }, _ => {
                    Debug.LogError("OutfitAlbumDetailDao Error");
                    downloadWait = false;
                }, () => {
                    downloadWait = false;
                }
            );

        }
        #endregion
    }

}
