/*
 * Shows the user's friends in a scroll list that reuses a fixed set of cells, and loads the friend
 * data one page at a time in a coroutine. With no keyword, each page is first looked up in the
 * local SQLite store and rebuilt from it; if that page is not stored, it is fetched from the
 * friend list API and then written into the store. With a keyword, each page comes from the search
 * API and is not cached. Loaded entries collect in otherUserInfos, which OnMove reads to fill
 * cells as they scroll into view. Initialize must run before StartLoadFriend, because the loader
 * and CreateCell use the fields it sets.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MinimalJson;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Model;
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Object = UnityEngine.Object;
using DG.Tweening;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Dao;


namespace Selririx.Pocoran.Controllers.Friend
{
    public class FriendListScrollController : MinimumScroll<FriendThumbnailController>
    {
        private const string CACHE_FILE = "friendlist.cache";

        /// <summary>
        /// Used three ways: as the number of cells shown, as the distance from the end of the
        /// loaded data that marks a cell as near the end in OnMove, and as the number of extra rows
        /// ItemCount reserves beyond the loaded entries.
        /// </summary>
        private const int SCROLL_BUFFER = 6;

        /// <summary>
        /// Holds the entries of every page loaded so far, in order, so a list index maps straight
        /// to a friend; it is cleared when the first page of a new load is handled.
        /// </summary>
        private List<OtherUserInformationForSqlite> otherUserInfos = new List<OtherUserInformationForSqlite>();
        
        private GameObject sessionObject;

        private TextureCache texCache;

        private bool isLoadRequested;

        private System.Action<FriendThumbnailController> onCreateCellAction;

        /// <summary>
        /// Stays true until the first page of a load has been handled; while true, the old list is
        /// cleared and TotalFriends and the page count are set from the response.
        /// </summary>
        private bool isFirstLoad;

        /// <summary>
        /// 友達一覧情報
        /// </summary>
        private FriendListDao friendListDao = new FriendListDao();

        /// <summary>
        /// 友達検索
        /// </summary>
        private FriendSearchDao friendSearchDao = new FriendSearchDao();

        public override bool IsReady
        {
            // The list only counts as ready once at least one friend entry is loaded and a prefab
            // is set.
            get { return base.IsReady && otherUserInfos.Count != 0 && cellPrefab != null; }
        }


        // 友達の総人数
        public int TotalFriends
        {
            get;
            private set;
        }


        public void Initialize(TextureCache texCache, GameObject sessionObject, System.Action<FriendThumbnailController> onCreateCellAction,FriendThumbnailController prefab, float prefabHeight)
        
        {
            this.texCache = texCache;
            this.sessionObject = sessionObject;
            this.onCreateCellAction = onCreateCellAction;
            this.cellPrefab = prefab;
            this.cellSize = prefabHeight;
            // The number of cells is fixed to SCROLL_BUFFER, whatever the height of the view.
            this.showCount = SCROLL_BUFFER;
        }

        /// <summary>
        /// 通信を行いフレンドリストを取れ代え、表示範囲にあるセルにデータを設定する
        /// </summary>
        /// <param name="keyword">検索キーワード</param>
        /// <param name="order">オーダー方法</param>
        /// <param name="onFirstLoad">初期読み込み時に呼ばれるコールバック</param>
        public void StartLoadFriend(string keyword, Selririx.Pocoran.Dao.OrderMethod order, System.Action<bool> onFirstLoad)
        {
            // The coroutine runs on this component, so Unity stops it when the component's object
            // is destroyed or deactivated.
            StartCoroutine(InnerLoad(sessionObject, keyword, order, onFirstLoad));
        }
        protected override void OnMove(FriendThumbnailController cell, int index)
        {
            // ItemCount can be up to SCROLL_BUFFER larger than the loaded data, so indices past
            // the end reach the else branch; those cells are hidden until their page arrives.
            if (0 <= index && index < otherUserInfos.Count)
            {
                cell.gameObject.SetActive(true);
                cell.name = "friend:" + index;

                cell.SetInfos(otherUserInfos[index], texCache);

                // Marks a load request when the cell is within SCROLL_BUFFER of the end, for
                // example 20 loaded and index 15 gives 5 < 6.
                if ((otherUserInfos.Count - index) < SCROLL_BUFFER)
                {
                    isLoadRequested = true;
                }
            }
            else
            {
                isLoadRequested = true;
                cell.gameObject.SetActive(false);
            }
        }
        protected override void OnCreateCell(FriendThumbnailController cell)
        {
            return;
        }
        protected override FriendThumbnailController CreateCell()
        {
            // The Vector3.one position is replaced at once, because SetParent with
            // worldPositionStays false places the cell in the content's local space.
            var cell = Instantiate(cellPrefab, Vector3.one, Quaternion.identity);
            cell.transform.SetParent(Scroll.content, false);

            if (onCreateCellAction != null)
            {
                // Gives the caller a hook on each new cell before it is first used.
                onCreateCellAction(cell);
            }

            return cell;
        }

        private IEnumerator InnerLoad(GameObject sessionObject, string keyword, Selririx.Pocoran.Dao.OrderMethod order, System.Action<bool> onFirstLoad)
        {
            // The page index starts at zero, while the cache and both APIs use 1-based page
            // numbers, hence currentPageIndex + 1 below.
            int currentPageIndex = 0;
            // Stays 0 unless the first page succeeds, so the do-while runs once when nothing is
            // found.
            int maxPageIndex = 0;
            var needSaveDBCache = false;

            isFirstLoad = true;
            isLoadRequested = true;
            do
            {
                // Unity's null check is also true for a destroyed object, so loading ends once the
                // session object is gone.
                if (sessionObject == null)
                {
                    yield break;
                }

                bool isApiCompleted = false;
                FriendPageGroup friendListGroup = null;


                if (string.IsNullOrEmpty(keyword))
                {
                    
                    #region 友人一覧
                    // Reads every cached friend row and keeps those stored with this 1-based page
                    // number; order is only passed on when the API is called.
                    var otherUserInfoList = ApplicationMonoBehaviour<Rdb>.Instance.GetDataSync<OtherUserInformationForSqlite>(null).FindAll(x => x.pageNo == currentPageIndex + 1);

                    if (otherUserInfoList.Count > 0)
                    {
                        friendListGroup = SetInfoBySqlite(currentPageIndex, friendListGroup, otherUserInfoList);

                        isApiCompleted = true;
                    }
                    else
                    {
                        // Both callbacks set isApiCompleted; on error friendListGroup stays null,
                        // which ends the load below.
                        friendListDao.GetFrindList(currentPageIndex + 1, order,
                        response =>
                        {
                            friendListGroup = response;
                            needSaveDBCache = true;
                            isApiCompleted = true;
                        },
                        ex =>
                        {
                            isApiCompleted = true;
                        });

                    }
                    #endregion
                }
                else
                {
                    #region 友人検索
                    // needSaveDBCache stays false here, so search results never enter the cache.
                    friendSearchDao.Search(currentPageIndex + 1, order, keyword,
                    response =>
                    {
                        friendListGroup = response;
                        isApiCompleted = true;
                    },
                    ex =>
                    {
                        isApiCompleted = true;
                    });
                    #endregion
                }


                // Polls once per frame until a callback fires, or stops waiting if the session
                // object is destroyed.
                while (isApiCompleted == false && sessionObject != null)
                {
                    yield return null;
                }

                // True only after a friend list API response, so data just read from the cache is
                // not written back.
                if (needSaveDBCache)
                {
                    SetIntoSqlite(friendListGroup);
                    needSaveDBCache = false;
                }

              
                // The old list is cleared only after the first page's result is in, so earlier
                // entries stay visible while that request is pending.
                if (isFirstLoad)
                {
                    otherUserInfos.Clear();
                    ItemCount = 0;
                }

                // A failed, empty or abandoned page ends the whole load; on the first page
                // TotalFriends and ItemCount are set to zero and onFirstLoad is called, while on
                // later pages the pages already loaded are kept. This exit also skips the final
                // Refresh after the loop.
                if (sessionObject == null || friendListGroup == null || friendListGroup.friendStatus == null || friendListGroup.friendStatus.Length == 0)
                {
                    if (sessionObject != null && isFirstLoad)
                    {
                        isFirstLoad = false;

                        TotalFriends = 0;
                        ItemCount = 0;

                        if (onFirstLoad != null)
                        {
                            onFirstLoad(false);
                        }
                    }

                    yield break;
                }

                otherUserInfos.AddRange(friendListGroup.friendStatus);

                if (isFirstLoad)
                {
                    isFirstLoad = false;

                    TotalFriends = friendListGroup.total;
                    // Page count from the first page's size, for example a total of 45 with 20 per
                    // page gives 45 / 20 + 1 = 3 pages; a total of 40 also gives 3, and the empty
                    // third page then ends the loop through the check above.
                    maxPageIndex = (friendListGroup.total / friendListGroup.friendStatus.Length) + 1;

                    if (onFirstLoad != null)
                    {
                        onFirstLoad(false);
                    }
                }

                // Shows loaded rows plus a buffer of placeholders, capped at the total, for
                // example a total of 45 with 20 loaded gives min(45, 26) = 26.
                ItemCount = Mathf.Min(TotalFriends, otherUserInfos.Count + SCROLL_BUFFER);

                ++currentPageIndex;

                isLoadRequested = false;
                Refresh();
            }
            while (currentPageIndex < maxPageIndex);

            // 最後の移動を反映させる。
            Refresh();
        }

        /// <summary>
        /// SQLite登録
        /// </summary>
        /// <param name="fpg">グループのデータ</param>
        private void SetIntoSqlite(FriendPageGroup fpg)
        {
            var tmpSql = ApplicationMonoBehaviour<Rdb>.Instance;

            #region checkNull
            if (fpg == null || fpg.friendStatus == null)
                return;
            var tmpCount = fpg.friendStatus.Length;
            if (tmpCount == 0)
                return;
            #endregion

            List<UserProfileForFriendSqlite> tmpProfile = new List<UserProfileForFriendSqlite>();
            List<UserAvatarTextureOtherUserInformation> tmpOtherUser = new List<UserAvatarTextureOtherUserInformation>();

            for (int i = 0; i < tmpCount; i++)
            {
                UserOutfitForSqlite tmpOutfit = new UserOutfitForSqlite();
                // Copies the profile's account id onto the status and avatar rows, and tags the
                // status with its page, so that SetInfoBySqlite and the page filter in InnerLoad
                // can join the rows back together.
                fpg.friendStatus[i].userAccountId = fpg.friendStatus[i].userProfile.userAccountId;
                fpg.friendStatus[i].userAvatarImage.userAccountId = fpg.friendStatus[i].userProfile.userAccountId;
                fpg.friendStatus[i].pageNo = fpg.page;

                tmpProfile.Add(fpg.friendStatus[i].userProfile);

                for (int j = 0, n = fpg.friendStatus[i].userProfile.trophies.Count(); j < n; j++)
                {
                    // Trophies are tagged with the owner's id, which is how SetInfoBySqlite finds
                    // them again.
                    fpg.friendStatus[i].userProfile.trophies[j].userAccountId = fpg.friendStatus[i].userAccountId;
                }

                tmpSql.RegistrationDataAtLocalDB(fpg.friendStatus[i].userProfile.trophies.ToArray(), false);

                fpg.friendStatus[i].outfit.userAccountId = fpg.friendStatus[i].userProfile.userAccountId;
                UserOutfitDataToSqlite(fpg.friendStatus[i].outfit, fpg.friendStatus[i].outfitAlbumId);
                tmpOtherUser.Add(fpg.friendStatus[i].userAvatarImage);
            }

            // The group, status, profile and avatar rows are written through a DOTween call
            // delayed by 0.001 s that ignores time scale, while trophies and outfits are written
            // at once; a cache read made before the delay passes will not see these rows.
            DOVirtual.DelayedCall(0.001f, () =>
            {
                tmpSql.RegistrationDataAtLocalDB(fpg, true);
                tmpSql.RegistrationDataAtLocalDB(fpg.friendStatus, false);
                tmpSql.RegistrationDataAtLocalDB(tmpProfile.ToArray(), false);
                tmpSql.RegistrationDataAtLocalDB(tmpOtherUser.ToArray(), false);
            }, true);

        }

        private void UserOutfitDataToSqlite(UserOutfit outfitData, long outfitAlbumId)
        {
            var tmpSql = ApplicationMonoBehaviour<Rdb>.Instance;

            UserOutfitDataForOther itemsAlbum = new UserOutfitDataForOther();

            int tmpCount = outfitData.items.Count;
            var ownedIdsntifiedItemIds = "";
            List<UserOutfitData> tmpString = new List<UserOutfitData>();

            for (int i = 0; i < tmpCount; i++)
            {
                var tmp = outfitData.items[i];
                var layerString = "";
                // Builds a comma-joined list of owned item ids, for example items 5 and 9 give
                // "5,9", which becomes the album row that UserOutfitMake splits again.
                ownedIdsntifiedItemIds += ((i == 0) ? "" : ",") + tmp.ownedIdentifiedItemId.ToString();
                for (int j = 0, count = tmp.layers.Count; j < count; j++)
                {
                    var str = tmp.layers[j];
                    // The layer ids are flattened the same way into layerIds, because the stored
                    // item keeps only this string.
                    layerString += ((j == 0) ? "" : ",") + str.ToString();
                }

                tmp.avatarId = outfitData.avatarId;
                tmp.layerIds = layerString;
                tmpString.Add(tmp);
            }

            tmpSql.RegistrationDataAtLocalDB(tmpString.ToArray(), false);

            itemsAlbum.albumId = outfitAlbumId;
            itemsAlbum.ownedIdentifiedItemIds = ownedIdsntifiedItemIds;

            DOVirtual.DelayedCall(0.001f, () =>
            {
                // The album row, keyed by outfitAlbumId, is written after the same short delay;
                // the item rows above are written at once.
                tmpSql.RegistrationDataAtLocalDB(itemsAlbum, true);
            }, true);
        }

        /// <summary>
        /// friendListGroupにキャッシュされているデータを入れて返している。
        /// </summary>
        private FriendPageGroup SetInfoBySqlite(int currentPageIndex, FriendPageGroup friendListGroup, List<OtherUserInformationForSqlite> otherUserInfoList)
        {
            var tmpSql = ApplicationMonoBehaviour<Rdb>.Instance;

            // Finds the cached group row for this 1-based page and loads each related table whole,
            // then matches rows to each friend by userAccountId.
            FriendPageGroup friendGroupData = tmpSql.GetDataSync<FriendPageGroup>(null).Find(x => x.page == currentPageIndex + 1);
            List<UserProfileForFriendSqlite> tmpUserProfile = tmpSql.GetDataSync<UserProfileForFriendSqlite>(null);
            List<UserAvatarTextureOtherUserInformation> tmpOtherUserAvatorTexture = tmpSql.GetDataSync<UserAvatarTextureOtherUserInformation>(null);
            List<UserTrophy> tmpTrophy = tmpSql.GetDataSync<UserTrophy>(null);
            List<UserOutfitDataForOther> tmpUserOutfitData = tmpSql.GetDataSync<UserOutfitDataForOther>(null);
            // The friend rows come from the caller's page filter, not from the stored group.
            friendGroupData.friendStatus = otherUserInfoList.ToArray();

            UserOutfitDataForOther tmpOutfitOtherData;
            var tmpFpgCount = friendGroupData.friendStatus.Length;
            for (int i = 0; i < tmpFpgCount; i++)
            {
                friendGroupData.friendStatus[i].userProfile = tmpUserProfile.Find(x => x.userAccountId == friendGroupData.friendStatus[i].userAccountId);
                friendGroupData.friendStatus[i].userAvatarImage = tmpOtherUserAvatorTexture.Find(x => x.userAccountId == friendGroupData.friendStatus[i].userAccountId);
                friendGroupData.friendStatus[i].userProfile.trophies = tmpTrophy.FindAll(x => x.userAccountId == friendGroupData.friendStatus[i].userAccountId).ToArray();
                // The outfit is rebuilt from the album row whose albumId matches the friend's
                // outfitAlbumId.
                tmpOutfitOtherData = tmpUserOutfitData.Find(x => x.albumId == friendGroupData.friendStatus[i].outfitAlbumId);
                friendGroupData.friendStatus[i].outfit = UserOutfitMake(tmpOutfitOtherData.ownedIdentifiedItemIds, friendGroupData.friendStatus[i].userAccountId);
            }

            friendListGroup = friendGroupData;

            // Empties the caller's list; the returned group keeps its own array copy, and the
            // incoming friendListGroup value is never read.
            otherUserInfoList.Clear();

            return friendListGroup;
        }

        public UserOutfit UserOutfitMake(string ids, long userAccountId)
        {
            var tmpSql = ApplicationMonoBehaviour<Rdb>.Instance;

            UserOutfit tmpModel = new UserOutfit();
            char[] tmpLabel = new char[] { ',' };
            string[] ownedIds = ids.Split(tmpLabel);

            // Keeps every stored outfit item whose ownedIdentifiedItemId, as text, matches one of
            // the split ids.
            List<UserOutfitData> tmpOut = tmpSql.GetDataSync<UserOutfitData>(null).Where(x => ownedIds.Contains(x.ownedIdentifiedItemId.ToString())).ToList();

            var tmpOutCount = tmpOut.Count;
            
            for (int i = 0; i < tmpOutCount; i++)
            {
                List<long> tmpList = new List<long>();
 
                string[] tmpLayer = tmpOut[i].layerIds.Split(tmpLabel);
               
                for (int j = 0, count = tmpLayer.Length; j < count; j++)
                {
                    long id;
                    var tryParse = long.TryParse(tmpLayer[j], out id);
                    // A part that fails to parse is still added, as 0, because TryParse sets its
                    // out value to zero on failure; an empty layerIds string gives one 0.
                    tmpList.Add(id);
                }

                // avatarId comes from the last matched item, and stays at its default when nothing
                // matched.
                tmpModel.avatarId = tmpOut[i].avatarId;
                tmpOut[i].layers = tmpList;
            }
            tmpModel.items = tmpOut;

            return tmpModel;
        }

        /// <summary>
        /// クリーンしてボートもクリーンする
        /// </summary>
        public void ClearAll()
        {
            // Empties the loaded entries as well as the base scroll state, so a later load starts
            // from an empty list.
            otherUserInfos.Clear();
            Clear();
        }

        private void OnDestroy()
        {
            ClearAll();
        }
    }
}
