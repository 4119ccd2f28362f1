/*
 * Shows a paged, scrolling ranking list in a singleton popup, reusing a fixed pool of ten cells.
 * Create builds the instance from a prefab, and Init sizes the pool, parents it to the overlay
 * canvas and requests the first page; input and scrolling stay off until that page answers. Each
 * frame UpdateListPos turns the content offset into a top row index, moves cells that left one end
 * of the view to the other end, and requests the next page once the view passes the middle of the
 * last page received. Closing plays a slide-out animation, after which the static Destroy runs the
 * finish callback and clears the singleton.
 */
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UniLinq;

namespace Selririx.Pocoran.Controller {
    public class CoordeSnapTwoPopup : MonoBehaviour {
        /// <summary>
        /// Set on the first Start ever, so the help page opens automatically only once per device.
        /// </summary>
        const string PREF_KEY_SNAPTWO_SHOWN = "CoordeSnapTwoPopup$Shown";
        /// <summary>
        /// Pages are requested from 1 upward, and GetRanking stops after this page.
        /// </summary>
        const long PAGE_MAX = 10;
        /// <summary>
        /// Size of the cell pool; rows beyond it are shown by moving these same cells.
        /// </summary>
        const int CELL_COUNT = 10;

        public CoordeSnapTwoCell cellPrefab;
        public GameObject rootObj;
        public GameObject rootCell;
        public ScrollRect scrollRect;
        public UIImageItem imageBg;
        public UICommonButton buttonClose;
        public UICommonButton buttonHelp;

        [SerializeField] private string HELP_PATH = "/help/14?index=2";

        public long debugSeriesId = 0;
        public bool debugStart = false;
        public int debugCellCount = CELL_COUNT;

        private Animation playAnim;

        private System.Action onFinishedAction = null;

        private RectTransform transContent;

        private List<CoordeSnapTwoCell> listCell = new List<CoordeSnapTwoCell>();
        private List<OutfitAlbumRanking> listRanking = new List<OutfitAlbumRanking>();

        private OutfitAlbumRankingDao daoRanking = new OutfitAlbumRankingDao();

        private long pageNum;
        private float cellSizeY;

        /// <summary>
        /// Rows that fit in the viewport, and the spare cells kept above and below it. For example,
        /// a 450-high viewport with 100-high cells gives 5 visible rows and (10 - 5) / 2 = 2 spares
        /// per side.
        /// </summary>
        private int dispCount = 0;
        private int dispRestHalf = 0;

        private int rankCurrent = 0;
        /// <summary>
        /// Top row index that triggers the next page request; 0 means no request is pending.
        /// </summary>
        private int nextDlRank = 0;

        /// <summary>
        /// True while a page request is in flight; CloseAction ignores close requests until it
        /// clears.
        /// </summary>
        private bool downloadWait = false;


        private static CoordeSnapTwoPopup inst;
        public static CoordeSnapTwoPopup Instance{ get{ return inst; } }

        /// <summary>
        /// Only the first call instantiates and runs Init; later calls return the existing instance
        /// and drop their finish_action.
        /// </summary>
        public static CoordeSnapTwoPopup Create(System.Action finish_action = null){
            if (inst == null) {
                inst = GameObject.Instantiate (Resources.Load<CoordeSnapTwoPopup> ("Prefabs/Common/CoordeSnapTwoPopup"));
                inst.Init (finish_action);
            }

            return inst;
        }
        public static bool DestroyWithOut(){
            if (inst != null) {
                inst.DestroyAfterOut ();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Release runs here and again from OnDisable, but the callback is nulled after its first
        /// call, so it fires once.
        /// </summary>
        public static void Destroy(){
            if (inst != null) {
                inst.Release ();
                GameObject.Destroy (inst.gameObject);
                inst = null;
            }
        }

        void Awake () {
        }
        void Start(){
            if (!PlayerPrefs.HasKey (PREF_KEY_SNAPTWO_SHOWN)) {
                PlayerPrefs.SetInt (PREF_KEY_SNAPTWO_SHOWN, 1);
                ShowHelp ();
            }
        }
        void Update () {
            UpdateListPos ();
            CommonHeader.CheckBackButton (CloseAction);
        }
        /// <summary>
        /// Unloading waits a frame so the assets of the object being disabled are no longer
        /// referenced.
        /// </summary>
        void OnDisable(){
            Release ();

            Observable.NextFrame ().Subscribe (_ => {
                Resources.UnloadUnusedAssets ();
            });
        }
        public void Release(){
            if (onFinishedAction != null) {
                onFinishedAction ();
                onFinishedAction = null;
            }
            listCell.Clear ();
        }

        public void DestroyAfterOut(){
            // playAnim is only assigned once the out animation starts, so repeated close requests
            // after that do nothing. The slide-out runs whether the avatar texture reload succeeds
            // or fails.
            if (playAnim == null) {
                UserAvatarTextureManager.Instance.ReloadSelfTexture ((ManekinTextureCacheData tex) => {
                    StartCoroutine (PlayOutAnim(Destroy));
                }, (System.Exception error) => {
                    StartCoroutine (PlayOutAnim(Destroy));
                });
            }
        }
        IEnumerator PlayOutAnim(System.Action func){
            playAnim = rootObj.GetComponent<Animation > ();
            playAnim.Play ("SubMenu_Slide_Out");
            while (playAnim.isPlaying) {
                yield return null;
            }
            func ();
        }

        void ShowHelp(){
            // Help is not opened while the profile view reports it is busy.
            if (CoordinateAlbumProfile.Instance != null && CoordinateAlbumProfile.Instance.IsBusy ()) {
                return;
            }

            if (!string.IsNullOrEmpty (HELP_PATH)) {
                string url = GlobalSettings.ApiEndPointUrl + HELP_PATH;

                PopupManager.Instance.CreateWebView(url, null);
            }
        }
        bool SetupCanvas(){
            Canvas overlayCanvas = OverlayCanvasManager.Instance.GetComponent<Canvas> ();
            if (overlayCanvas != null) {
                transform.SetParent (overlayCanvas.transform, false);
                return true;
            }
            return false;
        }
        /// <summary>
        /// When a profile view is open on top, closing closes that view and leaves this popup open.
        /// </summary>
        void CloseAction(){
            if (downloadWait) {
                return;
            }
            if (CoordinateAlbumProfile.Instance != null) {
                CoordinateAlbumProfile.DestroyWithOut ();
            } else {
                DestroyAfterOut ();
            }
        }

        public void Init(System.Action finish_action){
            // Blocked until InitCell runs after the first page responds, so the empty pool cannot
            // be scrolled.
            GetComponent<CanvasGroup> ().blocksRaycasts = false;
            scrollRect.enabled = false;

            cellSizeY = cellPrefab.GetRectTransform ().sizeDelta.y;
            // Ceiling rounding counts a partly visible row as visible.
            dispCount = Mathf.CeilToInt (scrollRect.GetRectTransform ().sizeDelta.y / cellSizeY);
            dispRestHalf = (CELL_COUNT - dispCount) / 2;
            transContent = scrollRect.content;
            CreateCell ();

            SetupCanvas ();

            onFinishedAction = finish_action;

            buttonClose.SetAction ((btn) => {
                CloseAction();
            });
            if (string.IsNullOrEmpty (HELP_PATH)) {
                buttonHelp.gameObject.SetActive (false);
            } else {
                buttonHelp.SetAction ((btn) => {
                    ShowHelp ();
                });
            }

            GetRanking ();
        }
        void CreateCell(){
            for (int i = 0; i < CELL_COUNT; i++) {
                CoordeSnapTwoCell cell = GameObject.Instantiate (cellPrefab);
                cell.transform.SetParent (rootCell.transform, false);
                SetCellPos (cell, i);

                listCell.Add (cell);
            }
            SetupScroll (CELL_COUNT);
        }
        /// <summary>
        /// Fills at most the first ten pooled cells; with fewer entries, the remaining cells are
        /// left as they are.
        /// </summary>
        void InitCell(){
            for (int i = 0; i < CELL_COUNT; i++) {
                if (i >= listRanking.Count) {
                    break;
                }
                listCell [i].Setup (listRanking [i], i);
            }
            GetComponent<CanvasGroup> ().blocksRaycasts = true;
            scrollRect.enabled = true;
        }
        void SetCellPos(CoordeSnapTwoCell cell, int num){
            RectTransform trans = cell.GetRectTransform ();
            Vector3 pos = trans.localPosition;
            // Puts the centre of row num that many cell heights below the top; with 100-high
            // cells, row 3 sits at -350.
            pos.y = -cellSizeY / 2f - cellSizeY * num;
            trans.localPosition = pos;
        }


        void GetRanking(){
            // pageNum is advanced as soon as the request is sent, so each call asks for the next
            // unrequested page.
            if (pageNum >= PAGE_MAX) {
                return;
            }
            GetRanking (pageNum + 1);
            pageNum++;
        }
        void GetRanking(long page){
            downloadWait = true;
            daoRanking.GetInfo (page, (OutfitAlbumRankingInfo info) => {
                AddRankingData (info.result);

                if(page == 1){
                    InitCell ();
                }

                // Sets the trigger to the middle of the page just added. A 20-entry first page
                // gives 20 - 10 - 1 = 9, so the second page is requested once row 9 reaches the
                // top. After the last page, 0 stops further requests.
                if (page < PAGE_MAX) {
                    int addRankMax = info.result.Length / 2;
                    nextDlRank = listRanking.Count - addRankMax - 1;
                } else {
                    nextDlRank = 0;
                }
            }, (System.Exception error) => {
                Debug.Log("OutfitAlbumRankingDao().GetInfo error. page=" + page);
                // The first page still runs InitCell on failure so the popup becomes usable.
                // nextDlRank stays 0, so scrolling requests no more pages.
                if(page == 1){
                    InitCell ();
                }
                downloadWait = false;
            }, () => {
                downloadWait = false;
            });
        }
        void AddRankingData(OutfitAlbumRanking[] array){
            int len = array.Length;
            for (int i = 0; i < len; i++) {
                listRanking.Add (array [i]);
            }
            // The scrollable height grows with every page, from the pool-sized height set in
            // CreateCell.
            SetupScroll (listRanking.Count);
        }

        void SetupScroll(int count){
            float y;
            y = cellPrefab.GetRectTransform().sizeDelta.y * count;
            transContent.sizeDelta = new Vector2 (transContent.sizeDelta.x, y);
        }

        void UpdateListPos(){
            if (transContent == null) {
                return;
            }

            float posY = transContent.localPosition.y;
            // The top visible row. With 100-high cells, an offset of 430 gives row 4; recycling
            // only runs when this number changes.
            int rankNum = (int)Mathf.Abs (posY / cellSizeY);
            if (rankNum != rankCurrent) {
                int max, i;
                max = listCell.Count;
                for (i = 0; i < max; i++) {
                    UpdateCellPos (listCell [i], rankNum);
                }

                // nextDlRank is zeroed right after the request, so crossing the threshold asks for
                // one page only.
                if (nextDlRank > 0) {
                    if (rankNum >= nextDlRank) {
                        GetRanking ();
                        nextDlRank = 0;
                    }
                }

                rankCurrent = rankNum;
            }
        }
        void UpdateCellPos(CoordeSnapTwoCell cell, int num){
            int rank = -1;
            // A cell more than dispRestHalf rows above the view goes one past the lowest cell, and
            // a cell past the lower spares goes one before the highest. Max and Min are
            // re-evaluated per cell, so cells moved in the same pass get consecutive ranks.
            if (cell.RankSelf < num - dispRestHalf) {
                rank = listCell.Max(dt => dt.RankSelf) + 1;
            } else if (cell.RankSelf >= num + dispCount + dispRestHalf) {
                rank = listCell.Min(dt => dt.RankSelf) - 1;
            }

            // Targets before row 0 or past the loaded entries leave the cell in place until more
            // data arrives.
            if (rank >= 0 && rank < listRanking.Count) {
                cell.Setup (listRanking [rank], rank);
                SetCellPos (cell, rank);
            }
        }
    }
}
