/*
 * Fetches banner data for postId once the data managers are ready and shows it in a wrapping
 * scroll, collapsing its layout size when there is nothing to show. SetAction's update callback
 * gives each cell game object a BannerCellController, caches it by object and rebinds it to a
 * banner index on every update. SetInfos clears that cache, so cells pick up the new list. With
 * auto set, Awake hides the group, Start connects, and a non-empty response shows it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;
using System;
using System.Linq;
using Selririx.Pocoran.Brains;
using Selririx.Framework;
using UniRx;

namespace Selririx.Pocoran.Controller
{
//バナー全体のグループコントローラー
	[RequireComponent(typeof(LayoutElement))]
	public class BannerGroupController : UIMonoBehaviour
	{
		
		/// <summary>
		/// APIのどこを見るか
		/// </summary>
		public string postId;
		
		/// <summary>
		/// バナーのサイズ
		/// </summary>
		public float width;
		public float height;
		
		/// <summary>
		/// 自動で読み込むか
		/// </summary>
		public bool auto;

        /// <summary>
        /// バナービュー
        /// </summary>
        public WrapedScroll wrapedScroll;
        
		/// <summary>
		/// バナー情報
		/// </summary>
		public List<BannerModel> infos;
		
		/// <summary>
		/// API読み込みが完了しているか
		/// </summary>
		public bool IsApiLoadComplete;
		
		/// <summary>
		/// バナーのImageItem
		/// </summary>
		public List<UIImageItem> bannerImageItems;
		
		/// <summary>
		/// バナーのレイアウト
		/// </summary>
		private LayoutElement layoutElement;

        /// <summary>
        /// バナー情報のIDとマッピング
        /// </summary>
        Dictionary<GameObject, BannerCellController> map = new Dictionary<GameObject, BannerCellController>();

        /// <summary>
        /// 同期読み込み可否
        /// </summary>
        bool isSyncLoadIfPossible;

        /// <summary>
        /// バナーサーバーへのアクセスが完了したかどうかを管理するフラグ
		/// # 事前準備で必要な処理に時間がかかる場合はこのフラグを参照し、
		/// # 準備が出来 次第「事前準備の完了」を宣言する。
        /// </summary>
        bool _isChecked = false;
        /// <summary>
        /// Becomes true once the request finishes either way, unlike IsApiLoadComplete, which stays
        /// false on the error path.
        /// </summary>
        public bool IsChecked => _isChecked;

		private LayoutElement Element
		{
			get
			{
				if (layoutElement == null)
				{
					layoutElement = GetComponent<LayoutElement>();
				}
				return layoutElement;
			}
		}



        /// <summary>
        /// When auto is set, the group stays hidden until data arrives.
        /// </summary>
        private void Awake()
        {
            bannerImageItems = new List<UIImageItem>();
            IsApiLoadComplete = false;
            if (auto)
            {
                Hide();
            }

        }

        private void Start()
        {
            if (auto)
            {
                Connect();
            }
        }

		/// <summary>
		/// アクション登録
		/// </summary>
		/// <param name="onClickedAction">押したとき</param>
		/// <param name="onFinishedAction">終わったとき</param>
		/// <param name="onClickedTerm">押しても良いかどうか</param>
        public void SetAction(Action onClickedAction, Action onFinishedAction, System.Func<bool> onClickedTerm)
        {
            if (wrapedScroll != null)
            {
                // Nothing is bound to cells until this callback is registered.
                wrapedScroll.SetUpdateAction((index, obj) =>
                {
                    // A game object seen for the first time has its controller initialised once,
                    // gets its click handler and has its image recorded; later updates only change
                    // its index.
                    if (!map.ContainsKey(obj))
                    {
                        map[obj] = obj.GetComponent<BannerCellController>();
                        map[obj].Init(infos, index, isSyncLoadIfPossible);
                        map[obj].SetAction(btn =>
                        {
                            // A click does something only when the banner has a schema: the
                            // caller's action runs first, then the banner's own touch action,
                            // which receives the finished callback.
                            if (btn.info != null && btn.info.HasSchema)
                            {
                                if (onClickedAction != null)
                                {
                                    onClickedAction();
                                }

                                btn.info.OnTouchedAction(onFinishedAction);
                            }
                        }, onClickedTerm);


                        bannerImageItems.Add(map[obj].image);

                    }
                    map[obj].SetIndex(index, isSyncLoadIfPossible);
                });
            }
        }

        /// <summary>
        /// バナーの情報を取得
        /// </summary>
        public void Connect(Action onComplete = null)
        {
			StartCoroutine (InnerConnect (onComplete));
        }

		/// <summary>
		/// Waits for the data managers before making the request; onComplete runs only when at
		/// least one banner arrives.
		/// </summary>
		IEnumerator InnerConnect(Action onComplete = null){
			// データマネージャーの初期化が終わるまで待機
			yield return new WaitUntil(() => Brains.Support.CheckDataManagersInit());
			IsApiLoadComplete = false;
			
			BannerModelDao request = new BannerModelDao();
            request.Request(postId, (infos) =>
            {
                // An empty or missing reply hides the group but still counts as loaded.
                if (infos == null || infos.Length == 0)
                {
                    Hide();
                }
                else
                {
                    SetInfos(ListExtensions.ToList(infos));
                    if (onComplete != null)
                    {
                        onComplete();
                    }

                }

                IsApiLoadComplete = true;
                _isChecked = true;
            }, (e) =>
            {
                // On error the group hides and only _isChecked is set.
                _isChecked = true;
                Hide();
            });
		}
		
		
		/// <summary>
		/// 情報をセットしてバナーを表示
		/// </summary>
		/// <param name="infos"></param>
		public void SetInfos(List<BannerModel> infos, bool isSyncLoadIfPossible = false)
        {
            // Stored for cells that the update callback binds later.
            this.isSyncLoadIfPossible = isSyncLoadIfPossible;
            if (wrapedScroll != null)
            {

                this.infos = infos;

                wrapedScroll.maxCount = infos.Count;

                // Clearing the cache makes each cell set up its controller and click handler again
                // with the new list on its next update.
                map.Clear();

                if(auto)
                    Show();
                
                // A single banner turns the scroll's auto mode off; two or more turn it on.
                var oneImageFlg = (wrapedScroll.maxCount <= 1);
                
                wrapedScroll.auto = !oneImageFlg;

                wrapedScroll.ForceUpdate();
            }
        }

        /// <summary>
        /// バナー表示を終了
        /// </summary>
        public void Hide()
        {

            if (wrapedScroll != null)
            {
                // Setting the minimum size to 0 lets the layout collapse the space the banner
                // took.
                Element.minWidth = 0;
                Element.minHeight = 0;

                wrapedScroll.gameObject.SetActive(false);
                wrapedScroll.scrollRect.velocity = Vector2.zero;
            }
        }

        /// <summary>
        /// バナー表示を開始
        /// </summary>
        public void Show()
        {
            if (wrapedScroll != null)
            {
                // Restores the banner's configured size in the layout.
                Element.minWidth = width;
                Element.minHeight = height;

                wrapedScroll.scrollRect.velocity = Vector2.zero;

                wrapedScroll.gameObject.SetActive(true);

                //なぜかずれるので無理やり調整
                var ls = transform.localScale;
                // Shrinks x by 0.01 and then restores it, so the final scale is unchanged.
                ls.x -= 0.01f;
                transform.localScale = ls;

                ls.x += 0.01f;
                transform.localScale = ls;
            }
        }
    }
}
