/*
 * Runs the server calls for a field task's lifecycle (start, join, end as accomplished, aborted or
 * failed, and resolve), keyed by an object instance id. Each call's result stream is cached, so a
 * repeat call for the same id returns the same stream instead of sending again. Start or join
 * records the task code for the instance. Accomplish, Abort and Fail need that code, and they then
 * drop the instance's start, join and code entries. While an end result is cached for an id,
 * further end or resolve calls for it send nothing. Items the server reports as spent are deducted
 * from the local inventory.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Util;
using UniRx;

namespace Selririx.Pocoran.Managers.Outing
{
    public class FieldTaskManager : SingletonMonoBehaviour<FieldTaskManager>
    {
        ///<summary>依頼開始通信リザルトマップ</summary>
        private Dictionary<long, IObservable<FieldTaskStartingResult>> startingResultMap = new Dictionary<long, IObservable<FieldTaskStartingResult>>();

        ///<summary>依頼参加通信リザルトマップ</summary>
        private Dictionary<long, IObservable<FieldTaskJoiningResult>> joiningResultMap = new Dictionary<long, IObservable<FieldTaskJoiningResult>>();

        ///<summary>依頼終了通信リザルトマップ</summary>
        private Dictionary<long, IObservable<FieldTaskResult>> endResultMap = new Dictionary<long, IObservable<FieldTaskResult>>();

        /// <summary>
        /// ここで管理するフィールドオブジェクトをインスタンスIDにより切り替えて、タスクの状態管理をする
        /// 依頼開始通信より前と、終了通信より後は有効な値を持たない
        /// (InstanceID<FieldTaskCode>Map へのキー設定条件に等しく)
        /// </summary>
        private Dictionary<long, long> taskCodeMap = new Dictionary<long, long>();

        /// <summary>依頼開始Dao</summary>
        private FieldTaskStartingDao startDao = new FieldTaskStartingDao();

        /// <summary>依頼達成/失敗/中止Dao</summary>
        private FieldTaskDao endDao = new FieldTaskDao();

        /// <summary>依頼参加Dao</summary>
        private FieldTaskJoiningDao joinDao = new FieldTaskJoiningDao();

        /// <summary>施設復旧Dao</summary>
        private FieldObjectRecastDao recastDao = new FieldObjectRecastDao();

        /// <summary>
        /// 依頼開始要求
        /// </summary>
        /// <returns>リザルトを流すObservable</returns>
        public IObservable<FieldTaskStartingResult> TaskStart(long instanceId)
        {
            // A repeat TaskStart, whether the first request is still running or has finished,
            // sends nothing new. An AsyncSubject keeps its final value, so late subscribers still
            // get the result.
            if (this.startingResultMap.ContainsKey(instanceId))
            {//インスタンスIdがすでに登録されていたらキャッシュを送る
                return startingResultMap[instanceId];
            }

            // 新規作成
            var response = new AsyncSubject<FieldTaskStartingResult>();

            // 通信実行
            startDao.GetResult(instanceId,
                x =>
                {
                    //通信結果を流す
                    if (x.result.body != null)
                    {
                        // The task code is recorded only when the result has a body. Without one,
                        // a later Accomplish, Abort or Fail for this instance throws
                        // KeyNotFoundException unless Join has set a code.
                        var spentCommodities = x.result.body.spentCommodities;
                        if ( spentCommodities != null )
                        {
                            this.ConsumeLocalCommodities(spentCommodities);
                        }

                        this.taskCodeMap[instanceId] = x.result.body.taskCode;
                    }
                    // The result is passed on whether or not it has a body. The AsyncSubject
                    // delivers it to subscribers only when the DAO's completion callback calls
                    // OnCompleted.
                    response.OnNext(x.result);
                },
                response.OnError,
                response.OnCompleted);

            // Subject に登録して次回に備える
            this.startingResultMap.Add(instanceId, response);

            return response;
        }

        /// <summary>
        /// 依頼参加
        /// </summary>
        /// <returns>The join.</returns>
        /// <param name="instanceId">Instance identifier.</param>
        public IObservable<FieldTaskJoiningResult> Join(long instanceId, long taskCode)
        {
            // The cache check runs before the code is stored, so a repeated Join with a different
            // taskCode keeps the first code.
            if (this.joiningResultMap.ContainsKey(instanceId))
            {//インスタンスIdがすでに登録されていたらキャッシュを送る
                return joiningResultMap[instanceId];
            }

            // Unlike TaskStart, the code is stored before the request, so Accomplish, Abort and
            // Fail can find it even if the join request fails.
            this.taskCodeMap[instanceId] = taskCode;

            // タスクコードデータ受け取り設定
            var response = new AsyncSubject<FieldTaskJoiningResult>();

            // 新規作成
            this.joinDao.GetResult(taskCode,
                x =>
                {
                    //通信結果を流す
                    if (x.result.body != null)
                    {
                        var spentCommodities = x.result.body.spentCommodities;
                        if (spentCommodities != null)
                        {
                            this.ConsumeLocalCommodities(spentCommodities);
                        }
                    }
                    response.OnNext(x.result);
                },
                response.OnError,
                response.OnCompleted);

            // Subject に登録して次回に備える
            this.joiningResultMap.Add(instanceId, response);

            return response;
        }

        /// <summary>
        /// 依頼達成
        /// </summary>
        /// <returns>リザルトを流すObservable</returns>
        public IObservable<FieldTaskResult> Accomplish(long instanceId)
        {
            // An ending already cached from Accomplish, Abort, Fail or Resolve is returned as it
            // is, so whichever ending ran first decides the result.
            if (this.endResultMap.ContainsKey(instanceId))
            {//インスタンスIdがすでに登録されていたらキャッシュを送る
                return endResultMap[instanceId];
            }

            // The indexer throws KeyNotFoundException when neither TaskStart nor Join has stored a
            // code for this instance.
            var taskCode = this.taskCodeMap[instanceId];

            // 情報破棄
            this.startingResultMap.Remove(instanceId);
            // Clearing these entries makes a later TaskStart or Join for the instance send a new
            // request. IsTaskStartSelf and IsJoining also stop reporting it.
            this.joiningResultMap.Remove(instanceId);
            this.taskCodeMap.Remove(instanceId);

            // 新規作成
            var response = new AsyncSubject<FieldTaskResult>();

            // 依頼完了の通信
            this.endDao.GetAccomplishedResult(
                taskCode,
                x =>
                {
                    // 通知
                    response.OnNext(x.result);
                },
                response.OnError,
                response.OnCompleted);

            // Subject に登録して次回に備える
            this.endResultMap[instanceId] = response;

            return response;
        }

        /// <summary>
        /// タスクの解決
        /// </summary>
        /// <param name="instanceId">Instance identifier.</param>
        /// <param name="status">Status.</param>
        /// <param name="light">If set to <c>true</c> light.</param>
        public IObservable<FieldTaskResolveResponse> Resolve(long instanceId, string status, bool light = false)
        {
            // 同じIDだったら送らない
            if (this.endResultMap.ContainsKey(instanceId))
            {
                // Empty completes at once without a value, so a caller waiting for a resolve
                // response receives nothing when an ending is already cached.
                return UniRx.Observable.Empty<FieldTaskResolveResponse>();
            }

            // 通信 エラーだったら2回やりなおす
            var result = FieldTaskResolveDao.RequestAsObservable(instanceId, status, light).ShowLoding("TaskResolve")
                .Retry(2)
                .Select(x =>
                    {
                        // アイテム消費処理
                        var spentCommodities = x.entry.body.spentCommodities;
                        // PublishLast shares one upstream subscription, so this mapping, with its
                        // item deduction and message display, runs once per response however many
                        // subscribers there are.
                        if (spentCommodities != null)
                        {
                            this.ConsumeLocalCommodities(spentCommodities);
                        }

                        // 通知メッセージ表示
                        if (x.message != null)
                        {
                            var message = new ResponseMessage(x.message);
                            message.Execute(CommonObjectManager.Instance);
                        }

                        // Only the entry goes downstream. The message and spent items are handled
                        // here as side effects.
                        return x.entry;
                    }).PublishLast();
            // Connect starts the request right away, even with no subscriber, and PublishLast
            // replays the last value to anyone who subscribes later.
            result.Connect();

            // 結果の登録
            this.endResultMap[instanceId] = result
                .Select(x => x.body.GetTaskResult());

            // The caller gets the resolve response, while the cached ending is the same shared
            // stream mapped through GetTaskResult, so both come from one request.
            return result;
        }

        /// <summary>
        /// キャッシュ削除
        /// </summary>
        /// <param name="instanceId">Instance identifier.</param>
        public void RemoveResultCache(long instanceId)
        {
            // Once the ending is dropped, Accomplish, Abort, Fail or Resolve for this instance
            // send a request again.
            this.endResultMap.Remove(instanceId);
        }

        /// <summary>
        /// 依頼中止
        /// </summary>
        /// <returns>リザルトを流すObservable</returns>
        public IObservable<FieldTaskResult> Abort(long instanceId)
        {
            // Uses the same steps as Accomplish: return a cached ending, require a stored code,
            // clear the start, join and code entries, then send the request.
            if (this.endResultMap.ContainsKey(instanceId))
            {//インスタンスIdがすでに登録されていたらキャッシュを送る
                return endResultMap[instanceId];
            }

            var taskCode = this.taskCodeMap[instanceId];

            // 情報破棄
            this.taskCodeMap.Remove(instanceId);
            this.startingResultMap.Remove(instanceId);
            this.joiningResultMap.Remove(instanceId);

            // 新規作成
            var response = new AsyncSubject<FieldTaskResult>();

            // 依頼完了の通信
            this.endDao.GetAbortResult(
                taskCode,
                x =>
                {
                    // 通知
                    response.OnNext(x.result);
                },
                response.OnError,
                response.OnCompleted);

            // Subject に登録して次回に備える
            this.endResultMap[instanceId] = response;

            return response;
        }

        /// <summary>
        /// 依頼失敗
        /// </summary>
        /// <returns>リザルトを流すObservable</returns>
        public IObservable<FieldTaskResult> Fail(long instanceId)
        {
            // Uses the same steps as Accomplish and Abort, ending with the failure request.
            if (this.endResultMap.ContainsKey(instanceId))
            {//インスタンスIdがすでに登録されていたらキャッシュを送る
                return endResultMap[instanceId];
            }

            var taskCode = this.taskCodeMap[instanceId];

            // 情報破棄
            this.taskCodeMap.Remove(instanceId);
            this.startingResultMap.Remove(instanceId);
            this.joiningResultMap.Remove(instanceId);

            // 新規作成
            var response = new AsyncSubject<FieldTaskResult>();

            // 依頼完了の通信
            this.endDao.GetFailedResult(
                taskCode,
                x =>
                {
                    // 通知
                    response.OnNext(x.result);
                },
                response.OnError,
                response.OnCompleted);

            // Subject に登録して次回に備える
            this.endResultMap[instanceId] = response;

            return response;
        }

        /// <summary>
        /// 施設回復
        /// </summary>
        public void Recovery(long instanceId, System.Action<FieldObjectRecastResponse> onNext, System.Action<Exception> onError)
        {
            // The response goes straight to the given callbacks and is not cached, so each call
            // sends a request. Null is passed as the completion callback.
            this.recastDao.GetResult(instanceId, onNext, onError, null);
        }

        /// <summary>
        /// 各情報を取得する
        /// </summary>
        public IObservable<FieldTaskStartingResult> GetStartingResult(long instanceId)
        {
            // Null, not an empty stream, means no start request is cached for this instance.
            return this.startingResultMap.ContainsKey(instanceId) ? this.startingResultMap[instanceId] : null;
        }

        /// <summary>
        /// 各情報を取得する
        /// </summary>
        public IObservable<FieldTaskJoiningResult> GetJoiningResult(long instanceId)
        {
            return this.joiningResultMap.ContainsKey(instanceId) ? this.joiningResultMap[instanceId] : null;
        }

        /// <summary>
        /// 各情報を取得する
        /// </summary>
        public IObservable<FieldTaskResult> GetEndResult(long instanceId)
        {
            return this.endResultMap.ContainsKey(instanceId) ? this.endResultMap[instanceId] : null;
        }

        /// <summary>
        /// 各情報を取得する
        /// </summary>
        public IObservable<FieldTaskResult> GetEndResultAndRemove(long instanceId)
        {
            if (this.endResultMap.ContainsKey(instanceId))
            {
                var result = this.endResultMap[instanceId];
                // The cached ending is handed back once. The next call for this id returns null,
                // and end calls for it send again.
                this.endResultMap.Remove(instanceId);
                return result;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 特定の情報を削除する
        /// </summary>
        public void RemoveStartingTask(long instanceId)
        {
            this.startingResultMap.Remove(instanceId);
        }

        /// <summary>
        /// 特定の情報を削除する
        /// </summary>
        public void RemoveJoiningTask(long instanceId)
        {
            this.joiningResultMap.Remove(instanceId);
        }

        /// <summary>
        /// 特定の情報を削除する
        /// </summary>
        public void RemoveTaskCode(long instanceId)
        {
            this.taskCodeMap.Remove(instanceId);
        }

        /// <summary>
        /// 依頼に参加中であるか取得する
        /// </summary>
        public bool IsJoining(long taskCode)
        {
            // Searches the codes of all instances, so the cost grows with the number of tracked
            // tasks. It stays true from start or join until an end call or RemoveTaskCode removes
            // the entry.
            return this.taskCodeMap.ContainsValue(taskCode);
        }

        /// <summary>
        /// 依頼開始がローカルプレイヤであるか
        /// </summary>
        /// <param name="instanceId"></param>
        /// <returns></returns>
        public bool IsTaskStartSelf(long instanceId)
        {
            // True from TaskStart until an end call or RemoveStartingTask. Join does not set it.
            return this.startingResultMap.ContainsKey(instanceId);
        }

        /// <summary>
        /// 持ち物のアイテム消費処理
        /// </summary>
        /// <param name="spentCommodities"></param>
        private void ConsumeLocalCommodities(OwnedCommodity[] spentCommodities)
        {
            // Each spent entry is deducted by item id and quantity, so an empty array deducts
            // nothing.
            for (int loop = 0; loop < spentCommodities.Length; loop ++)
            {
                var item = spentCommodities[loop];
                // 消費アイテムあれば消費
                OwnedItemManager.Instance.ConsumeCommodityItem(item.itemId, item.quantity);
            }
        }
    }
}
