/*
 * Spawns and manages visitor characters on the grid. CreateAll splits the visit list by the number
 * of free slots OtherManekinManager reports: those that fit are spawned every 5 seconds, the rest
 * one per 10-second tick. Every spawn goes through Create, which, once the used count reaches
 * OthersLimit, starts a leave animation on the oldest visitor and sets removeWait. RemoveManekin
 * then frees that slot, destroys the old visitor, drops it from the head of the list and clears
 * the flag, which new visitors can query through IsRemoveWait.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Selririx.Framework;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;
using UniRx;
using UnityEngine;
using ListExtensions = Selririx.Pocoran.Utils.ListExtensions;

namespace Selririx.Pocoran.Controllers
{
    /// <summary>
    /// 迷い人たちをコントロールするクラス
    /// </summary>
    public class VisitorGroupController : CustomMonoBehaviour
    {
        // 迷い人作成に使用するプレハブ
        private GameObject visitorPrefab;

        // 消去する迷い人
        private VisitorController removeManekin;

        // 消去するかどうか
        private bool removeWait;

        // 迷い人の数を管理
        public const int OTHERS_RESERVE = 2;
        
        public static int OthersLimit
        {
            get
            {
                // Worked example: a MaxCount of 10 gives max(8, 2) = 8, while any MaxCount of 4 or
                // less yields 2.
                return Mathf.Max(ManekinManager.MaxCount - OTHERS_RESERVE, OTHERS_RESERVE);
            }
        }

        public List<VisitorController> visitorControllerList = new List<VisitorController>();

        public bool isVisibleVisitors = true;

        private void Start()
        {
            visitorControllerList.Clear();
        }

        /// <summary>
        /// 迷い人を作成する
        /// </summary>
        /// <param name="model"></param>
        /// <param name="v3"></param>
        /// <returns></returns>
        public VisitorController Create(UserVisit model, Vector3 v3, bool isManekinVisible = true)
        {
            // Stays -1 when no visitor is replaced; otherwise it carries the departing visitor's
            // id into Initialize.
            int userId = -1;
            removeManekin = null;
            // 迷い人が保持できる数を超えていたら古いものから削除
            if (OtherManekinManager.Instance.GetUsedCount() >= OthersLimit)
            {
                // The head of the list is the oldest visitor because new ones are appended at the
                // end; RemoveManekin later drops index 0 on that basis.
                removeManekin = visitorControllerList[0];
                userId = (int) removeManekin.model.visitorId;
                // StartRemoveManekin is passed as the callback of this animation call, and
                // removeWait stays set until RemoveManekin has finished.
                removeManekin.manekin.Manekin.SetAnimationEx("Visit", false, StartRemoveManekin);
                removeWait = true;
            }

            if (visitorPrefab == null)
            {
                // The prefab is loaded from Resources on first use and kept for later spawns.
                visitorPrefab = Resources.Load<GameObject>("Prefabs/Common/Visitor");
            }
            
            GameObject instance = GameObject.Instantiate(visitorPrefab, v3, Quaternion.identity) as GameObject;
            VisitorController visitor = instance.GetComponent<VisitorController>();
            // IsRemoveWait is handed over as a delegate so the new visitor can ask whether the
            // replaced one is still being removed.
            visitor.Initialize(model, userId, IsRemoveWait, this, isManekinVisible);
            visitorControllerList.Add(visitor);
            // Blocking events from this visitor hide it by id through HideVisitor.
            visitor.onBlock += HideVisitor;
            instance.name = "visi " + model.visitorId;
            return visitor;
        }

		/// <summary>
		/// 削除が完了するまで待つ
		/// </summary>
		/// <returns></returns>
		bool IsRemoveWait()
        {
            return removeWait;
        }

        /// <summary>
        /// 待機用のエネミーの削除を開始する
        /// </summary>
        void StartRemoveManekin()
        {
            StartCoroutine(RemoveManekin());
        }

        /// <summary>
        /// 待機用のエネミーの削除
        /// </summary>
        /// <returns></returns>
        IEnumerator RemoveManekin()
        {
            // 削除する
            OtherManekinManager.Instance.RemoveByUserId(removeManekin.model.visitorId, true);
            // リセット
            RendererUtil.ReSetAlpha(removeManekin.manekin.MeshRenderer);
            CommunicationManager.Instance.DeleteTarget(removeManekin.gridWalkController);
            
            // ちょっと待つ
            yield return null;
            // Destruction waits one frame, after the slot has been freed and the communication
            // target removed.
            removeManekin.Destroy(0);

            visitorControllerList.RemoveRange(0, 1);
            
            removeManekin = null;
            // The flag is cleared last, so waiters see it drop only after the old visitor is gone
            // from the list.
            removeWait = false;
        }

        /// <summary>
        /// 全員作成
        /// </summary>
        /// <param name="models"></param>
        public void CreateAll(UserVisit[] models, bool isManekinVisible)
        {
            // An empty array returns before the list is cleared, so existing visitors are kept.
            if (models.Count() <= 0)
            {
                return;
            }
            visitorControllerList.Clear();
            models.ToList().ForEach(a =>
            {
                a.visitorMessage = null;
            });
            // 作成できる数を算出
            int reserveCount = OtherManekinManager.Instance.GetUnUsedCount();
            var reserveVistiors = models.Skip(0).Take(reserveCount).ToList();
            var unreserveVisitors = models.Skip(reserveCount).Take(models.Count()).ToList();
            StartCoroutine(IntervalCreate(reserveVistiors, unreserveVisitors, isManekinVisible));
        }

        private IEnumerator IntervalCreate(List<UserVisit> visitors, List<UserVisit> changeVisitors,
            bool isManekinVisible)
        {
            foreach (UserVisit visitor in visitors)
            {
                // The wait comes before each spawn, so even the first visitor appears only after 5
                // seconds.
                yield return new WaitForSeconds(5);
                CreateRandom(visitor, isManekinVisible);
            }

            // The interval emits 0, 1, 2 and so on every 10 seconds, and each tick is used as the
            // index into changeVisitors; ticks past the end do nothing, and the subscription is
            // disposed with this component.
            Observable.Interval(TimeSpan.FromSeconds(10))
                .Where(l => l < changeVisitors.Count)
                .Subscribe(l =>
                {
                    CreateRandom(changeVisitors[(int) l], isManekinVisible);
                }).AddTo(this);
        }

        private void CreateRandom(UserVisit model, bool isManekinVisible)
        {
            List<IsometricPosition> gridList = SingletonMonoBehaviour<GridManager>.Instance.GetBlankGrids();
            // The spawn point is a random blank grid cell converted to world space.
            Vector3 v3 = gridList.GetRandom().IsometricToWorldPoint();
            var visitor = Create(model, v3, isManekinVisible);
            visitor.canStartIdlingMotion = true;
            // 通信用に登録
            CommunicationManager.Instance.AddTarget(visitor.gridWalkController);
        }

        /// <summary>
        /// 迷い人を表示する
        /// </summary>
        public void ShowVisitors()
        {
            foreach (var each in visitorControllerList)
            {
                // Visitors missing a name controller, manekin or renderer are skipped, yet
                // isVisibleVisitors still records the new state.
                if (each.NameController == null || each.manekin == null || each.manekin.MeshRenderer == null)
                {
                    continue;
                }

                each.NameController.ShowName();
                each.EnableTouch();
                each.manekin.MeshRenderer.enabled = true;
            }

            isVisibleVisitors = true;
        }

        /// <summary>
        /// 迷い人を非表示にする
        /// </summary>
        public void HideVisitors()
        {
            foreach (var each in visitorControllerList)
            {
                if (each.NameController == null || each.manekin == null || each.manekin.MeshRenderer == null)
                {
                    continue;
                }

                each.DisableTouch();
                each.NameController.HideName();
                each.manekin.MeshRenderer.enabled = false;
            }

            isVisibleVisitors = false;
        }
        
        /// <summary>
        /// Hides every listed visitor with the given id by the same steps as HideVisitors, but
        /// leaves isVisibleVisitors unchanged.
        /// </summary>
        public void HideVisitor(long visitorId)
        {
            foreach (VisitorController each in visitorControllerList)
            {
                if (each.model.visitorId == visitorId)
                {
                    if (each.NameController == null || each.manekin == null || each.manekin.MeshRenderer == null)
                    {
                        continue;
                    }
                    each.DisableTouch();
                    each.NameController.HideName();
                    each.manekin.MeshRenderer.enabled = false;
                }
            }
        }

        /// <summary>
        /// 指定範囲外に歩かせる
        /// </summary>
        /// <param name="fromX">除外するX始点</param>
        /// <param name="toX">除外するX終点</param>
        /// <param name="fromY">除外するY始点</param>
        /// <param name="toY">除外するY終点</param>
        /// <param name="maxRange">除外後の歩く長さ</param>
        public void ExpelVisiterFromRange(int fromX, int toX, int fromY, int toY, int maxRange = 8)
        {
            foreach (VisitorController each in visitorControllerList)
            {
                Vector3 position = each.transform.position;
                // Only visible visitors whose world x and y fall inside the inclusive rectangle
                // are moved; the int bounds are compared directly with the transform position.
                if (each.isManekinVisibled &&
                    position.x >= fromX && position.x <= toX && position.y >= fromY && position.y <= toY)
                {
                    each.gridWalkController.RandomWalkExceptRange(fromX, toX, fromY, toY, maxRange);
                }

            }
        }
    }
}
