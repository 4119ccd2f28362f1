/*
 * Manages a group of outing-field task objects: it spawns one child controller per mapped field
 * object, either from an asset bundle or by cloning an object that the field worker is still
 * using, and funnels every tap into one shared stream. A tap that passes the pre-checks becomes
 * the current task object, and the other public methods act on it. The caller walks it through a
 * requirement confirmation chain (availability, then one consumable, item or outfit check), then
 * the StartTaskAsObservable or JoinTaskAsObservable coroutine, then TaskSuccess, TaskFail or
 * TaskAbort, and finally TaskEnd, which applies the rewards. The finish observable built by the
 * start or join coroutine is what TaskResolve waits on, so resolving needs a successful start or
 * join first. Help requests from scene objects are shown as balloons over the requesting player
 * and are tapped into the same shared stream.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Controllers.Outing;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Brains;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Triggers;

namespace Selririx.Pocoran.Controller
{  
    public class TaskObjectGroupController : CustomMonoBehaviour
    {
        /// <summary>
        /// Popup prefab used when a required item is missing, the shop was closed, and the task
        /// object has no UrlComponent; its confirm action leaves the field for the item's placement
        /// or the garden shop.
        /// </summary>
        [SerializeField]
        ConsumeItemMoveableItemPopupController moveableItemPopupPrefab;
        [SerializeField]
        NewItemPopup newItemPopupPrefab;

        /// <summary>
        /// Parent under which the level requirement display for under-levelled objects is created.
        /// </summary>
        [SerializeField]
        RectTransform requireLevelDisplay;
        [SerializeField]
        OutingItemRequireLevelDisplayController requireLevelDisplayPrefab;
        /// <summary>
        /// Objects whose required level is above the player's level at spawn time; the level-up
        /// handler in Awake removes each one once the player reaches its level.
        /// </summary>
        List<TaskObjectBaseController> notEnoughLevelObjects = new List<TaskObjectBaseController>();

        [SerializeField]
        private OutfitRequirementPopup outfitRequirementPopupPrefab;

        [SerializeField]
        private SimpleImageConfirmPopupController simpleImageConfirmPopupPrefab;
        /// <summary>
        /// Labels for the three consumables, indexed by the SimpleImageConfirmPopupItem value cast
        /// to int, so the enum order has to match this array and ConfirmRequiredTexts2.
        /// </summary>
        private static readonly string[] ConfirmRequiredItemTexts = new string[] {
            "キャンディ",
            "ダイヤ",
            "ポイント"
        };

        /// <summary>
        /// Index 0 is the confirm prompt used when the player has enough, index 1 the shortage
        /// message; both take the consumable label from ConfirmRequiredItemTexts.
        /// </summary>
        private static readonly string[] ConfirmRequiredTexts1 = new string[] {
                "{0}を消費して" + ColomeConst.NL + "アトラクションを行いますか？",
                "<color=\"#ff0000\">{0}が不足しています</color>"
            };
        /// <summary>
        /// Second popup line with the required amount, indexed like ConfirmRequiredItemTexts; the
        /// last entry is worded in points rather than a count.
        /// </summary>
        private static readonly string[] ConfirmRequiredTexts2 = new string[] {
                "必要数：{0}個",
                "必要数：{0}個",
                "必要ポイント：{0}pt"
            };

        /// <summary>
        /// Static, so taps on objects of every group instance and taps on help balloons all go
        /// through one subject, and every OnTapObjectAsObservable subscriber sees them.
        /// </summary>
        static Subject<TaskObjectBaseController> onTapObject = new Subject<TaskObjectBaseController>();

        /// <summary>
        /// Each subscription runs StartTaskCoroutine anew as a micro coroutine, and it acts on
        /// whatever currentTaskObject is at that moment; it emits true on success, false on a
        /// refused start, or an error.
        /// </summary>
        public IObservable<bool> StartTaskAsObservable { get; private set; }

        public IObservable<bool> JoinTaskAsObservable { get; private set; }

        public IObservable<FinishTaskStatus> OnFinishTaskAsObservable
        {
            get { return onFinishTaskAsObservable; }
        }

        /// <summary>
        /// Hot finish stream of the current task, replaced and connected on each successful start
        /// or join; it is null until the first one, so TaskResolve and OnFinishTaskAsObservable
        /// need a start or join first.
        /// </summary>
        private IConnectableObservable<FinishTaskStatus> onFinishTaskAsObservable;

        /// <summary>
        /// Counts spawn completions: incremented when an asset bundle load callback finishes (even
        /// if the prefab lacks a TaskObjectBaseController) or right away for a replaced clone.
        /// </summary>
        private int instantiatedNum;

        /// <summary>
        /// The default of 999 keeps IsInit false until LoadObjects replaces it with the number of
        /// spawns actually started, unless instantiatedNum reaches that value first.
        /// </summary>
        private int initInstantiateNum = 999;

        public int InitInstantiateNum
        {
            get { return initInstantiateNum; }
            set { initInstantiateNum = value; }
        }

        /// <summary>
        /// Ids of items the player had no archive entry for, filled by EndTaskCoroutine and
        /// consumed one by one by ShowNewItemPopup.
        /// </summary>
        List<long> newItemList;

        public long replaceTargetId;
        /// <summary>
        /// Set by Instantiate to the task object found in the field worker just before
        /// ReplaceInstantiate clones it.
        /// </summary>
        public TaskObjectBaseController replaceObjectPrefab;

        /// <summary>
        /// Set by OnTapObjectAsObservable before the pre-check runs, so it can point at an object
        /// that failed the pre-check; most methods below dereference it without a null check.
        /// </summary>
        TaskObjectBaseController currentTaskObject;

        /// <summary>
        /// The two task observables are built once here; the level-up subscription lives as long as
        /// this GameObject.
        /// </summary>
        private void Awake()
        {
            StartTaskAsObservable = Observable.FromMicroCoroutine<bool>(StartTaskCoroutine);
            JoinTaskAsObservable = Observable.FromMicroCoroutine<bool>(JoinTaskCoroutine);

            UserDataManager.OnLevelUpAsObservable.Subscribe(x =>
            {
                // Walks backwards so that RemoveAt(i) does not shift the unvisited entries and
                // skip one.
                for (var i = notEnoughLevelObjects.Count - 1; 0 <= i; i--)
                {
                    var obj = notEnoughLevelObjects[i];
                    if (obj.IsEnoughLevel(x.level))
                    {
                        obj.SetEnough();
                        notEnoughLevelObjects.RemoveAt(i);
                    }
                    // Runs for every listed object, including one just marked enough and removed,
                    // so its level display is refreshed with the new level as well.
                    obj.DisplayRequiredLevelOrUpdate(requireLevelDisplayPrefab, requireLevelDisplay, x.level);
                }
            }).AddTo(gameObject);
        }

        /// <summary>
        /// True once as many spawn callbacks have finished as LoadObjects started; for example, 5
        /// mapped objects with known field objects give initInstantiateNum 5, and IsInit turns true
        /// after the fifth asset load callback.
        /// </summary>
        public bool IsInit()
        {
            return instantiatedNum >= initInstantiateNum;
        }

        /// <summary>
        /// フィールドオブジェクトIDのタスクオブジェクトを取り除く(サーバーでなくなったもの)
        /// </summary>
        public void RemoveTaskObject(long fieldObjectId)
        {
            // Includes inactive children, so disabled chance-based objects are also removed; every
            // match is destroyed, not only the first.
            foreach (var taskObject in GetComponentsInChildren<TaskObjectBaseController>(true))
            {
                if (taskObject.FieldObject != null && taskObject.Id == fieldObjectId)
                {
                    Destroy(taskObject.gameObject);
                }
            }
        }

        public void Load(MappedFieldObject[] mappedFieldObjects)
        {
            StartCoroutine(LoadObjects(mappedFieldObjects));
        }

        /// <summary>
        /// Starts one spawn per frame: it yields only after a spawn was started, and mapped entries
        /// with no field object master are skipped without yielding or counting.
        /// </summary>
        IEnumerator LoadObjects(MappedFieldObject[] mappedFieldObjects)
        {
            var masterManager = OutingObjectMasterManager.Instance;
            var expectedInstantiateNum = 0;
            var len = mappedFieldObjects.Length;
            for (var mci = 0; mci < len; mci++)
            {
                var mappedInfo = mappedFieldObjects[mci];
                var fieldObject = masterManager.GetFieldObject(mappedInfo.fieldObjectId);
                if (fieldObject != null)
                {
                    var res = false;
                    // Chance-based objects start disabled and are handed to
                    // AppearanceChanceManager, which decides later whether they show; objects
                    // without IAppearanceSwitchableWithChance stay as they are.
                    if (mappedInfo.HasChanceToAppear())
                    {
                        res = Instantiate(mappedInfo, taskObject =>
                        {
                            var app = taskObject.GetComponent<IAppearanceSwitchableWithChance>();
                            if (app != null)
                            {
                                taskObject.Disable();
                                AppearanceChanceManager.Add(app);
                            }
                        });
                    }
                    else
                    {
                        res = Instantiate(mappedInfo);
                    }
                    
                    // Instantiate returns true once a spawn has started, not when it has finished,
                    // so this count is compared with instantiatedNum in IsInit.
                    if (res)
                    {
                        expectedInstantiateNum++;
                        yield return null;
                    }
                }
            }

            // Written only after the whole array has been walked, so IsInit keeps using the
            // previous value (999 at first) while loading runs.
            initInstantiateNum = expectedInstantiateNum;
        }

        /// <summary>
        /// Returns false only when the field object master is missing; otherwise it returns true
        /// right away, while the bundle load and setup finish later in the Subscribe callback,
        /// where onComplete is called only if the prefab carries a TaskObjectBaseController.
        /// </summary>
        public bool Instantiate(MappedFieldObject mappedInfo, Action<TaskObjectBaseController> onComplete = null)
        {
            var fieldObjectId = mappedInfo.fieldObjectId;
            var fieldObject = OutingObjectMasterManager.Instance.GetFieldObject(fieldObjectId);
            if (fieldObject == null)
            {
                return false;
            }

            // 作業中に読み込みが走った場合
            // タスク中のマップは再利用して再読み込みのロードを無くす
            if (Controllers.Quest.FieldWorker.Working && Controllers.Quest.FieldWorker.TaskObjects.Length > 0)
            {
                // While the field worker is busy, a task object it already holds for the same
                // mapped id is cloned synchronously instead of loading the bundle again.
                var mapId = mappedInfo.mappedFieldObjectId;
                var Find = Controllers.Quest.FieldWorker.TaskObjects.FirstOrDefault(o => o.MappedFieldObjectId == mapId);
                if (Find != null && Find.TaskObject != null)
                {
                    replaceObjectPrefab = Find.TaskObject;
                    ReplaceInstantiate(mappedInfo, fieldObject, onComplete);
                    return true;
                }
            }

            // The level is read before the asynchronous load, so the requirement check in the
            // callback compares against the level at call time.
            var currentLevel = UserDataManager.Instance.GetCurrentLevel().level;

            // The bundle key is the field object's bundle id plus the "_prefab" suffix, and the
            // bundle is unloaded by the same key once the callback has run.
            SingleAssetBundleManager.Instance.Load<GameObject>(fieldObject.bundleId + "_prefab", false)
                .Subscribe(x =>
                {
                    // The GameObject argument picks the inherited Object.Instantiate, not this
                    // class's overload that takes a MappedFieldObject.
                    var taskObject = Instantiate(x).GetComponent<TaskObjectBaseController>();
                    if (taskObject != null)
                    {
                        taskObject.Initialize(transform, fieldObject, mappedInfo);

                        // A missing requirement counts as level 0, so such objects never enter
                        // notEnoughLevelObjects.
                        var requiredLevel = (fieldObject.requirement == null) ? 0 : fieldObject.requirement.levelCapacity;
                        if (currentLevel < requiredLevel)
                        {
                            notEnoughLevelObjects.Add(taskObject);
                            taskObject.DisplayRequiredLevelOrUpdate(requireLevelDisplayPrefab, requireLevelDisplay, currentLevel);
                        }

                        // The object itself is passed as state, and every tap forwards it into the
                        // shared static subject.
                        taskObject.OnTapAsObservalbe.SubscribeWithState(taskObject, (p, t) =>
                        {
                            onTapObject.OnNext(t);
                        });

                        // Help requests that arrive already achieved are dropped, so no balloon is
                        // made for them.
                        if (taskObject.IsSceneObject)
                        {
                            var sceneObject = taskObject as Controllers.Quest.SceneTaskObjectBaseController;
                            sceneObject.OnRecievedHelpRequestAsObservable
                                .Where(x2 => !x2.IsAchieved())
                                .Subscribe(x2 => SetHelpBalloon(x2));
                        }

                        if (onComplete != null)
                        {
                            onComplete(taskObject);
                        }
                    }

                    // Incremented whether or not the prefab had a task controller, so IsInit can
                    // still become true.
                    instantiatedNum++;
                    AssetBundleManager.Instance.UnloadAssetBundle(fieldObject.bundleId + "_prefab", false);
                }).AddTo(gameObject);
            return true;
        }

        /// <summary>
        /// If the requesting player's controller exists, the balloon is created now; if the player
        /// is in the room but not yet spawned, it waits for the first matching connection;
        /// otherwise nothing is shown.
        /// </summary>
        public void SetHelpBalloon(Controllers.Quest.SceneTaskObjectBaseController sceneTaskObject)
        {
            var participationInfo = sceneTaskObject.GetHeadParticipationInfo();
            var userId = participationInfo.photonPlayer.ID;
            // 表示プレイヤーが来ていたら即生成
            var playerController = participationInfo.GetPlayerController();
            // The wait subscription is tied to the scene object's GameObject, so destroying the
            // object drops a pending balloon.
            if (playerController == null)
            {
                if (PhotonUtil.IsExistPlayer(userId))
                {
                    // いなければ来てから吹き出しを生成
                    OutingPlayerManager.Instance.OnOutingPlayerConnectedAsObservable
                        .Where(connectedPlayer => connectedPlayer.photonView.ownerId == userId)
                        .FirstOrDefault()
                        .Subscribe(connectedPlayer => {
                            CreateHelpBalloon(connectedPlayer, sceneTaskObject);
                        }).AddTo(sceneTaskObject.gameObject);
                }
                return;
            }

            this.CreateHelpBalloon(playerController, sceneTaskObject);
        }

        /// <summary>
        /// Creates the balloon, wires its tap into the shared tap stream, removes it on the first
        /// event that leaves no participants or that achieves the task, and keeps its
        /// remaining-count caption up to date.
        /// </summary>
        private Controllers.Quest.PlayerBalloonController CreateHelpBalloon(
            OutingPlayerController playerController,
            Controllers.Quest.SceneTaskObjectBaseController sceneTaskObject
        )
        {
            var helpBalloon = PlayerBalloonManager.Instance.CreateHelpBalloon();
            // For the local player's own request the navigation target is cleared with an empty
            // id.
            if (playerController.UserId == UserSettings.GetId())
            {
                helpBalloon.navi.SetTargetId(string.Empty);
            }

            // Placed once at the player's overhead point; this method does not move it afterwards.
            helpBalloon.SetPosition(playerController.Overhead.position);

            // 吹き出しタップのオブザーバブル登録
            helpBalloon.OnTapBalloonObservable
                .Where(_ => sceneTaskObject.IsJoinable())
                .SubscribeWithState2(playerController, helpBalloon, (
                    (Unit _, OutingPlayerController p, Controllers.Quest.PlayerBalloonController _helpBalloon) =>
                    {
                        // Sets the action point to the requesting player's current position, or to
                        // the balloon when the controller is gone, then sends the task through the
                        // same path as a direct tap, where the group's predicate and pre-check
                        // apply.
                        sceneTaskObject.SetCurrentActionPoint(
                            p != null
                                ? p.CurrentPosition
                                : _helpBalloon.transform.position);
                        onTapObject.OnNext(sceneTaskObject);

                    }
                ));

            // 参加解除か、達成で吹き出しを削除
            sceneTaskObject
                .OnDecreaseParticipationAsObservable()
                .Where((_) => sceneTaskObject.GetParticiptaionCount() == 0)
                .Merge(
                    sceneTaskObject
                        .OnIncreaseParticipationAsObservable()
                        .Where((_) => sceneTaskObject.IsAchieved())
                )
                .FirstOrDefault()
                .Subscribe(_ => {
                    // Only the first matching event is taken, and the subscription ends with the
                    // balloon's GameObject, so a destroyed balloon cannot be destroyed twice.
                    if (helpBalloon != null)
                    {
                        helpBalloon.Destroy();
                    }
                }).AddTo(helpBalloon.gameObject);

            // 吹き出しのキャプション表示
            var count = Math.Max(0, sceneTaskObject.AdditionalRequiredNum - sceneTaskObject.JoinCount + 1);
            // Remaining count is AdditionalRequiredNum minus JoinCount plus one, clamped at zero;
            // for example 3 additional and 1 joined shows 3, and 3 additional with 5 joined shows
            // 0.
            helpBalloon.SetText("あと" + count.ToString() + "人");
            // 残数が変わるたびにキャプションをリプレース
            sceneTaskObject
                .OnIncreaseParticipationAsObservable()
                .Merge(
                    sceneTaskObject.OnDecreaseParticipationAsObservable()
                )
                .Select(_ => Math.Max(0, sceneTaskObject.AdditionalRequiredNum - sceneTaskObject.JoinCount + 1))
                .Subscribe(remainCount => {
                    // Recomputed on every increase or decrease in participation, using the same
                    // formula as the first caption.
                    helpBalloon.SetText("あと" + remainCount + "人");
                }).AddTo(helpBalloon.gameObject);
            
            return helpBalloon;
        }

        /// <summary>
        /// 開始してもいいかいなかの事前チェック
        /// </summary>
        /// <returns></returns>
        public bool CanStartPreCheck()
        {
            // Checks run in order: a current object exists, it is not locked, it has a field
            // object, it is out of recast time, and the player meets the level requirement; the
            // first failure stops the rest.
            if (currentTaskObject == null)
            {
                return false;
            }

            if (currentTaskObject.IsLock)
            {
                return false;
            }

            var fieldObject = currentTaskObject.FieldObject;
            if (fieldObject == null)
            {
                return false;
            }

            // CheckRecastTime shows the recast UI itself on failure, so this method adds no alert
            // for it.
            if (!CheckRecastTime())
            {
                return false;
            }

            // Preリクエストを行う前に、レベル制限のチェックを行う。
            var requirement = fieldObject.requirement;
            if (requirement == null)
            {
                return true;
            }

            // Only the level check shows an alert from this method; the other failures return
            // false silently.
            if (!UserDataManager.Instance.IsEnoughLevel(requirement.levelCapacity))
            {
                AlertManager.Instance.ShowAlert(string.Format(AlertManager.AlertMessage.LEVEL_ROCK, (int)requirement.levelCapacity), true);
                return false;
            }

            return true;
        }

        /// <summary>
        /// リキャストタイムをチェック
        /// </summary>
        /// <returns></returns>
        public bool CheckRecastTime()
        {
            // Help tasks skip every recast check.
            if (currentTaskObject.IsHelp())
            {
                return true;
            }

            var nowManagedTime = DateTimeManager.Instance.GetManagedTime();
            // A common recast time takes over from the object's own recast: a true from
            // TryShowCommon blocks the start.
            if (currentTaskObject.HasCommonRecastTime)
            {
                var isRecast = RecastTimeManager.Instance.TryShowCommon(currentTaskObject, nowManagedTime);
                return !isRecast;
            }

            // The object's own recast passes once its end time is at or before the managed time.
            if (currentTaskObject.RecastTime.IsEnd(nowManagedTime))
            {
                return true;
            }

            // On failure the recast display gets the instance id and whether the field object is
            // recastable, and the start is refused.
            RecastTimeManager.Instance.Show(currentTaskObject.InstanceId, nowManagedTime, currentTaskObject.FieldObject.IsRecastable);

            return false;
            
        }

        /// <summary>
        /// 利用可能かチェック
        /// </summary>
        /// <returns></returns>
        public bool HasAvailableCheck()
        {
            // True when a required quest has to be verified or an availability type other than
            // None is set; either one sends ConfirmRequirement through ConfirmAvailability first.
            return currentTaskObject.HasRequiredQuest() ||
                currentTaskObject.AvailabilityType != TaskAvailabilityType.None;
        }

        public bool HasCandyOrDiamondOrPointRequirement()
        {
            return currentTaskObject.HasCandyOrDiamondOrPointRequirement();
        }

        public bool HasRequiredItem()
        {
            return currentTaskObject.HasRequiredItem();
        }

        public bool HasOutfitRequirement()
        {
            return currentTaskObject.HasOutfitRequirement();
        }

        /// <summary>
        /// Runs the availability step first when needed, then the consumable, item or outfit step;
        /// each step either calls onNext with the join flag or calls onCancel.
        /// </summary>
        public void ConfirmRequirement(Action<bool> onNext, Action onCancel)
        {
            if (HasAvailableCheck()) {
                // The flag from the availability step is not forwarded; ConfirmRequirementItem
                // computes the join flag again when it finishes.
                ConfirmAvailability((success) => ConfirmRequirementItem(onNext, onCancel), onCancel);
            }
            else {
                ConfirmRequirementItem(onNext, onCancel);
            }
        }

        /// <summary>
        /// Only the first matching kind is confirmed: consumables before required items before
        /// outfits, so an object with both candy and a required item only goes through the candy
        /// confirmation here.
        /// </summary>
        private void ConfirmRequirementItem(Action<bool> onNext, Action onCancel) {
            if (HasCandyOrDiamondOrPointRequirement())
            {
                ConfirmConsumeCandyOrDiamondOrPoint(onNext, onCancel);
            }
            else if (HasRequiredItem())
            {
                ConfirmConsumeRequiredItem(onNext, onCancel);
            }
            else if (HasOutfitRequirement())
            {
                ConfirmOutfitRequirement(onNext, onCancel);
            }
            else
            {
                // Objects with no item requirement go straight on with the current join flag.
                onNext(IsJoinable()); // これ以上必要条件の確認がないので、タスク開始リクエスト送信へ移動する。
            }
        }

        /// <summary>
        /// A required quest is checked through QuestStatusDao; otherwise the availability type is
        /// checked through AvailabilityStatusDao. Either way onNext or onCancel is called before
        /// the task object gets the status, and a request error only cancels.
        /// </summary>
        public void ConfirmAvailability(Action<bool> onNext, Action onCancel)
        {
            // A passed quest check is recorded in IsVerifiedRequiredQuest.
            if (currentTaskObject.HasRequiredQuest())
            {
                QuestStatusDao.Send(currentTaskObject.RequiredQuestId,
                    status =>
                    {
                        if (status.result)
                        {
                            currentTaskObject.IsVerifiedRequiredQuest = true;
                            onNext(IsJoinable());
                        }
                        else
                        {
                            onCancel();
                        }

                        // The single quest result is wrapped as an availability response of type
                        // PoolJumper, so OnAvailabilityStatus always receives the same shape.
                        var response = new AvailabilityStatusResponse() {
                            checkList = new AvailabilityStatusCheckList[] {
                                new AvailabilityStatusCheckList() {
                                    name = status.name,
                                    result = status.result
                                }
                            },
                            isAvailableDate = true,
                            AvailabilityType = TaskAvailabilityType.PoolJumper,
                        };
                        // With one entry, IsAllCheckSuccess simply equals the quest result.
                        response.IsAllCheckSuccess = response.checkList.All(c => c.result);
                        currentTaskObject.OnAvailabilityStatus(response);
                    },
                    error => onCancel()
                );
            }
            else
            {
                AvailabilityStatusDao.Send(currentTaskObject.AvailabilityType,
                    status =>
                    {
                        // The response is stamped with the requested availability type before the
                        // task object sees it.
                        status.AvailabilityType = currentTaskObject.AvailabilityType;
                        // All on an empty checkList gives true, so a response without checks
                        // counts as all passed.
                        status.IsAllCheckSuccess = status.checkList.All(c => c.result);
                        if (status.IsAvailable)
                        {
                            onNext(IsJoinable());
                        }
                        else
                        {
                            onCancel();
                        }
                        currentTaskObject.OnAvailabilityStatus(status);
                    },
                    error =>
                    {
                        onCancel();
                    }
                );
            }
        }

        /// <summary>
        /// キャンディーかダイヤかイベントポイントの消費通知
        /// </summary>
        public void ConfirmConsumeCandyOrDiamondOrPoint(Action<bool> onNext, Action onCancel)
        {
            // Picks the consumable kind, the required amount and the owned count, then shows the
            // shared confirmation popup; the point kind asks the server first.
            SimpleImageConfirmPopupItem type = SimpleImageConfirmPopupItem.Other;
            var status = UserDataManager.Instance.GetStatus();
            long usedCount = 0;
            long count = 0;
            var candy = currentTaskObject.GetCandyRequirement();
            var diamond = currentTaskObject.GetDiamondRequirment();
            // A point requirement takes precedence over candy and diamond.
            if (currentTaskObject.HasPointRequirement())
            {
                type = SimpleImageConfirmPopupItem.Point;
                //イベントポイントの取得
                usedCount = currentTaskObject.MappedInfo.requiredEventPoint.amount;
                // The server prepare call decides whether points are enough, and OnTaskPrepare
                // receives its result on both branches, after the popup or cancel.
                FieldTaskPrepareDao.Send(
                    currentTaskObject.InstanceId,
                    prepare =>
                    {
                        // With DisablePointErrorPopup set, a point shortage cancels without any
                        // popup.
                        if (!prepare.canExecute && currentTaskObject.DisablePointErrorPopup)
                        {
                            // ポイント不足POPUPを出さない
                            onCancel();
                        }
                        else
                        {
                            // The owned count is turned into long.MaxValue or 0, so with a
                            // positive required amount the popup's available check follows
                            // canExecute alone.
                            count = prepare.canExecute ? long.MaxValue : 0;
                            ShowConsumeCandyOrDiamondOrPointPopup(type, usedCount, count, onNext, onCancel);
                        }

                        currentTaskObject.OnTaskPrepare(prepare);
                    },
                    error => onCancel()
                );
            }
            else
            {
                //キャンディかダイヤを利用
                type = (candy > 0) ? SimpleImageConfirmPopupItem.Candy : SimpleImageConfirmPopupItem.Diamond;

                // Candy wins when both are set; for example candy 5 and diamond 2 asks for 5 candy
                // and compares against status.candy.
                usedCount = (candy > 0) ? candy : diamond;
                // For example, 5 candy required with 3 owned makes the popup show the shortage
                // text, and its confirm button then cancels.
                count = (candy > 0) ? status.candy : status.diamond;
                ShowConsumeCandyOrDiamondOrPointPopup(type, usedCount, count, onNext, onCancel);
            }
        }

        /// <summary>
        /// Builds both popup lines from the kind and amounts; confirming continues only when the
        /// owned count covers the requirement, and the close button always cancels.
        /// </summary>
        public void ShowConsumeCandyOrDiamondOrPointPopup(
            SimpleImageConfirmPopupItem type, long usedCount,
            long count = 0,
            Action<bool> onNext = null,
            Action onCancel = null)
        {

            // The enum value indexes ConfirmRequiredItemTexts and ConfirmRequiredTexts2, so it has
            // to be 0, 1 or 2.
            var i = (int)type;
            // Equality is enough, so owning exactly the required amount counts as available.
            var available = count >= usedCount;
            var message1 = string.Format(available ? ConfirmRequiredTexts1[0] : ConfirmRequiredTexts1[1], ConfirmRequiredItemTexts[i]);
            var message2 = string.Format(ConfirmRequiredTexts2[i], usedCount);
            var confirmPopup = PopupManager.Instance.Create<SimpleImageConfirmPopupController>(simpleImageConfirmPopupPrefab);
            // The popup is created at zero scale before its content is set.
            confirmPopup.transform.localScale = Vector3.zero;
            // The confirm callback decides on the available flag captured above, not on a fresh
            // count, and it logs the consumption event only on the available path.
            confirmPopup.SetInfo(message1, message2, null, type, -1, () =>
            {
                if (available)
                {
                    if (onNext != null)
                    {
                        onNext(IsJoinable());
                    }
                    //消費されたものに使われたボタンを紐づけるためログをだしておく　キャンセルされた可能性もある
                    ColomeGAUtil.LogEventWithCustomDim(
                        ColomeGAEvent.Category.Act.ToString(),
                        ColomeGAEvent.Action.Consume.ToString(),
                        "消費:" + type.ToString()
                    );
                }
                else
                {
                    if (onCancel != null)
                    {
                        onCancel();
                    }
                }
            }, () =>
            {
                // Both callbacks are optional here, so null checks guard them.
                if (onCancel != null)
                {
                    onCancel();
                }
            });
        }

        /// <summary>
        /// 必要なアイテムの消費通知
        /// </summary>
        public void ConfirmConsumeRequiredItem(Action<bool> onNext, Action onCancel)
        {
            // The join flag is taken before the balloon appears and reused when the item is handed
            // over, even if joinability changes meanwhile.
            var isJoin = IsJoinable();

            var itemConsumeBalloon = PlayerBalloonManager.Instance.CreateConsumeRquriedItemBalloon(currentTaskObject.BalloonPoint, currentTaskObject.GetRequiredItemId(), onCancel);
            // A null balloon means the required item master was not found; the flow cancels.
            if (itemConsumeBalloon == null)
            {
                Debug.LogWarning("RequiredItemMaster Is Not Found");
                onCancel();
                return;
            }

            // Only the first drag or click is handled. Unless one of the paths below returns early
            // (custom behaviour, or an item that is neither athletics nor gardening), a
            // consumption analytics event is logged for the chosen item.
            itemConsumeBalloon.OnDragButtonObservable
                .Merge(itemConsumeBalloon.OnClickButtonObservable)
                .FirstOrDefault()
                .SubscribeWithState(isJoin, (btn, _isJoin) =>
                {
                    // A removable item ends the check: camera movement is allowed again, the
                    // balloon is destroyed, and the task continues with the earlier join flag.
                    if (btn.IsRemovable)
                    {
                        CameraMoveManager.Instance.stopCameraMove = false;

                        Destroy(itemConsumeBalloon.gameObject);
                        onNext(_isJoin);
                    }
                    else
                    {
                        Destroy(itemConsumeBalloon.gameObject);

                        var itemMaster = btn.master;
                        // A task-specific not-enough behaviour takes over the whole shortage flow,
                        // including cancel.
                        var itemBehaviour = currentTaskObject.GetComponent<IBehaviorInItemsNotEnough>();
                        if (itemBehaviour != null)
                        {
                            itemBehaviour.Invoke(itemMaster, onCancel);
                            return;
                        }
                        else
                        {
                            // Without such a behaviour, only athletics or gardening items lead to
                            // the shop; any other item just cancels.
                            if (!itemMaster.IsAthleticsItem && !itemMaster.IsGardeningItem)
                            {
                                onCancel();
                                return;
                            }
                        }

                        // Opens the outing shop on the missing item with two callbacks: the first
                        // reruns this confirmation, the second handles a close without it.
                        OutingBrain.Instance.outingShopController.Show(
                            itemMaster.GetItemId(),
                            () => {
                                // Reruns the whole check, so a new balloon reflects what the
                                // player now owns.
                                ConfirmConsumeRequiredItem(onNext, onCancel);
                            },
                            () => {
                                // With no UrlComponent on the task object, the item popup offers a
                                // move to where the item can be obtained.
                                var urlComponent = currentTaskObject.GetComponent<Selririx.Pocoran.Common.UrlComponent>();
                                if (urlComponent == null)
                                {
                                    // 入手先が不明なものはショップへ
                                    var popup = PopupManager.Instance.Create<ConsumeItemMoveableItemPopupController>(moveableItemPopupPrefab);
                                    popup.Init(
                                        itemMaster.GetItemId(),
                                        () => {
                                            // Photon is disconnected before any scene move; with
                                            // no placement, or when MoveScene returns false, the
                                            // garden shop scene loads with the item id as its
                                            // parameter.
                                            var placement = itemMaster.GetPlacement();
                                            PhotonNetwork.Disconnect();
                                            var forceFallback = new Action(() => {
                                                Debug.LogError("強制シーン遷移");
                                                var param = new Dictionary<string, object>();
                                                param["itemId"] = itemMaster.GetItemId();
                                                ApplicationMonoBehaviour<SceneManager>.Instance.Load(SceneManager.SceneName.GardenShop, param);
                                            });

                                            if (placement == null) {
                                                forceFallback();
                                                return;
                                            } else {
                                                var result = placement.MoveScene(itemMaster.GetItemKind(), ApplicationMonoBehaviour<DateTimeManager>.Instance.GetManagedTime(), itemMaster.GetItemId());
                                                if (!result)
                                                {
                                                    forceFallback();
                                                }
                                                return;
                                            }
                                        },
                                        onCancel,
                                        true
                                    );
                                }
                                else
                                {
                                    // URLを持つものはイベントの説明ページへ
                                    var confirmPopup = PopupManager.Instance.Create<SimpleImageConfirmPopupController>(simpleImageConfirmPopupPrefab);
                                    // With a UrlComponent, the confirm popup opens the component's
                                    // URL, and onCancel is handed to UrlSchemeUtil as well.
                                    confirmPopup.SetInfo(
                                        itemMaster.GetItemName() + "を持っていません",
                                        "イベントの説明ページに\n移動しますか？",
                                        null,
                                        itemMaster.GetItemId(),
                                        () => {
                                            // The URL is read only when the player confirms.
                                            var url = urlComponent.GetUrl();
                                            UrlSchemeUtil.Execute(url, onCancel);
                                        },
                                        onCancel
                                    );
                                }
                            }
                        );
                    }

                    // お金をつかった商品の件数
                    ColomeGAUtil.LogEventWithCustomDim(
                        ColomeGAEvent.Category.Act.ToString(),
                        ColomeGAEvent.Action.Consume.ToString(),
                        "消費:" + btn.master.GetItemId().ToString()
                    );
                }).AddTo(gameObject);
        }

        /// <summary>
        /// 装備していないアイテムの通知
        /// </summary>
        public void ConfirmOutfitRequirement(Action<bool> onNext, Action onCancel)
        {
            // A satisfied outfit requirement continues at once; otherwise the popup gets cancel
            // and a Photon disconnect action, and onNext is not called from this path.
            if (currentTaskObject.MappedInfo.outfitRequirement.isSatisfied)
            {
                onNext(IsJoinable());
            }
            else
            {
                // The popup also gets the mapped info and the managed time; its third callback is
                // null.
                var popup = PopupManager.Instance.Create<OutfitRequirementPopup>(outfitRequirementPopupPrefab);
                popup.SetInfo(
                    currentTaskObject.MappedInfo,
                    () => PhotonNetwork.Disconnect(),
                    onCancel,
                    null,
                    ApplicationMonoBehaviour<DateTimeManager>.Instance.GetManagedTime()
                );
            }
        }


        /// <summary>
        /// True only when the object does not need a move and, for expanded field objects, is
        /// reachable.
        /// </summary>
        public bool CheckMoveNotNecessary()
        {
            if (currentTaskObject.IsMoveNecessary)
            {
                return false;
            }

            var fieldObject = currentTaskObject.FieldObject;
            if (fieldObject.IsExpand && !currentTaskObject.IsReachable())
            {
                return false;
            }

            return true;
        }

        public bool IsJoinablePoint()
        {
            return currentTaskObject.IsJoinablePoint(OutingPlayerManager.Instance.PlayerController.CurrentPosition);
        }

        /// <summary>
        /// Only help requests on scene objects that are still joinable count; every other object
        /// returns false.
        /// </summary>
        public bool IsJoinable()
        {
            if (currentTaskObject.IsSceneObject)
            {
                var sceneObject = currentTaskObject as Controllers.Quest.SceneTaskObjectBaseController;
                if (sceneObject.IsHelp() && sceneObject.IsJoinable())
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsExist()
        {
            return currentTaskObject != null;
        }

        /// <summary>
        /// Non-scene objects are never help requests.
        /// </summary>
        public bool IsHelp()
        {
            if (currentTaskObject.IsSceneObject)
            {
                var sceneObject = currentTaskObject as Controllers.Quest.SceneTaskObjectBaseController;
                return sceneObject.IsHelp();
            }
            return false;
        }

        public bool IsAchieved()
        {
            if (currentTaskObject.IsSceneObject)
            {
                var sceneObject = currentTaskObject as Controllers.Quest.SceneTaskObjectBaseController;
                return sceneObject.IsAchieved();
            }
            return false;
        }

        /// <summary>
        /// The predicate filters first, then the object becomes current, then the pre-check runs,
        /// so a failed pre-check still leaves currentTaskObject changed.
        /// </summary>
        public IObservable<TaskObjectBaseController> OnTapObjectAsObservable(Func<TaskObjectBaseController, bool> predicate)
        {
            return onTapObject
                .Where(predicate)
                .Do(x => currentTaskObject = x)
                .Where(_ => CanStartPreCheck());
        }

        /// <summary>
        /// Decided when called: without a current object or with Cancellation off, the stream is
        /// empty even if the current object changes later.
        /// </summary>
        public IObservable<Vector3> OnCancelAsObservable()
        {
            if (currentTaskObject == null || !currentTaskObject.Cancellation)
            {
                return Observable.Empty<Vector3>();
            }
            return this.OnInputShortClickWithOutUIAsObservable();
        }

        /// <summary>
        /// Moves the local player toward the current object's join point through the synced move.
        /// </summary>
        public void MoveToObject()
        {
            OutingPlayerManager.Instance.PlayerController.MoveToSync(currentTaskObject.GetCurrentJoinPoint());
        }

        /// <summary>
        /// Runs EndTaskCoroutine on the main thread dispatcher's update micro coroutine, so the end
        /// result is polled each frame.
        /// </summary>
        public void TaskEnd(Action onComplete, Action<Exception> onError)
        {
            MainThreadDispatcher.StartUpdateMicroCoroutine(EndTaskCoroutine(onComplete, onError));
        }

        /// <summary>
        /// Tasks that needed a server start report success straight away; the others wait for
        /// TaskResolve before the object's success handling and animation run.
        /// </summary>
        public void TaskSuccess(Action onComplete)
        {
            if (currentTaskObject.RequiredStart)
            {
                //TaskObject終了処理,Resolve
                FieldTaskManager.Instance.Accomplish(currentTaskObject.InstanceId);
                currentTaskObject.OnTaskSuccess(onComplete);
                //TaskObjectの終了アニメーションはOnTaskSuccess相当とする
                currentTaskObject.ExecuteTaskSuccessAsObservable();
            }
            else
            {
                //Start応答待ち
                TaskResolve(() =>
                {
                    currentTaskObject.OnTaskSuccess(onComplete);
                    //Resolveイベント終了としてアニメーションの実行はこのタイミングで行う
                    currentTaskObject.ExecuteTaskSuccessAsObservable();
                });
            }
        }

        /// <summary>
        /// Three paths: a server-started task reports failure directly, a task that needs a fail
        /// request waits for TaskResolve, and any other fails locally without the server.
        /// </summary>
        public void TaskFail(Action onComplete)
        {
            if (currentTaskObject.RequiredStart)
            {
                FieldTaskManager.Instance.Fail(currentTaskObject.InstanceId);
                currentTaskObject.OnTaskFail(onComplete);
                //TaskObjectの終了アニメーションはOnTaskFail相当とする
                currentTaskObject.ExecuteTaskFailAsObservable();
            }
            else if (currentTaskObject.RequiredFailRequest)
            {
                // Same resolve wait as on success, so the prize group code is set before the
                // failure handling runs.
                TaskResolve(() =>
                {
                    currentTaskObject.OnTaskFail(onComplete);
                    //Resolveイベント終了としてアニメーションの実行はこのタイミングで行う
                    currentTaskObject.ExecuteTaskFailAsObservable();
                });
            }
            else
            {
                // No server call here; only the object's local failure handling and animation run.
                currentTaskObject.OnTaskFail(onComplete);
                //Resolveイベント終了としてアニメーションの実行はこのタイミングで行う
                currentTaskObject.ExecuteTaskFailAsObservable();
            }
        }

        /// <summary>
        /// Waits for the task's finish status, sends it with the LightResolve flag to the resolve
        /// request, then updates the top menu and stores the prize group code before calling
        /// onComplete.
        /// </summary>
        public void TaskResolve(Action onComplete)
        {
            // Needs onFinishTaskAsObservable from a prior successful start or join; each finish
            // value produces its own resolve request.
            OnFinishTaskAsObservable
                .SelectMany(x =>
                    FieldTaskManager.Instance.Resolve(
                        currentTaskObject.InstanceId,
                        x.Value,
                        currentTaskObject.LightResolve
                    )
                ).SubscribeWithState(currentTaskObject, (r, x) =>
                {
                    // Candy and diamond are read from currentTaskObject at callback time, while
                    // the prize group code goes to the object captured when the subscription was
                    // made.
                    var candy = (currentTaskObject.FieldObject.requirement == null) ? 0 : currentTaskObject.FieldObject.requirement.candy;
                    var diamond = (currentTaskObject.FieldObject.requirement == null) ? 0 : currentTaskObject.FieldObject.requirement.diamond;

                    // 消費時は候補報酬グループがないためココで画面表示
                    if (candy > 0)
                    {
                        Menu.Instance.topMenu.AddCandy(-candy, 0.0f);
                    }
                    else if (diamond > 0)
                    {
                        Menu.Instance.topMenu.AddDiamond(-diamond, 0.0f);
                    }
                    // 共通処理
                    x.PrizeGroupCode = r.body.prizeGroupCode;
                    // Called on success and also after the error alert, so the caller always goes
                    // on.
                    onComplete();
                },
                (e, _) =>
                {
				    // A failed resolve is logged and alerted, then completion still runs without a
				    // prize group code.
				    Debug.LogException(e);
				    AlertManager.Instance.ShowAlert("通信に失敗しました。", true);
				    onComplete();
			    });
        }

        /// <summary>
        /// Reports the abort for the instance, then lets the object run its own abort handling with
        /// the callback.
        /// </summary>
        public void TaskAbort(Action onComplete)
        {
            FieldTaskManager.Instance.Abort(currentTaskObject.InstanceId);
            currentTaskObject.OnTaskAbort(onComplete);
        }

        /// <summary>
        /// Emits true and completes on success; emits false without completing when the server
        /// refuses the start; errors when the request fails or returns nothing.
        /// </summary>
        IEnumerator StartTaskCoroutine(IObserver<bool> observer)
        {
            // Tasks that need no server start connect their finish stream and start locally in the
            // same call.
            if (!currentTaskObject.RequiredStart)
            {
                // Connected before OnTaskStart, so finish events raised from then on reach
                // TaskResolve.
                onFinishTaskAsObservable = currentTaskObject.CreateFinishTaskAsObservable();
                onFinishTaskAsObservable.Connect();
                currentTaskObject.OnTaskStart();
                //TaskObjectのイベントチェック等と同一のフレームでアニメーションの実行をしたい場合は、ここでExecuteTaskStartAsObservableを実行する。
                currentTaskObject.ExecuteTaskStartAsObservable();

                observer.OnNext(true);
                observer.OnCompleted();
                yield break;
            }

            var instanceId = currentTaskObject.InstanceId;
            // A start request already in flight for this instance is reused, so no second start is
            // sent.
            var startTask = FieldTaskManager.Instance.GetStartingResult(instanceId);
            if (startTask == null)
            {
                startTask = FieldTaskManager.Instance.TaskStart(instanceId);
            }

            var yi = startTask.ToYieldInstruction();
            // Polls once per frame; a canceled request leaves the loop with no result and ends in
            // the null-result error below.
            while (!yi.HasResult && !yi.IsCanceled && !yi.HasError)
            {
                yield return null;
            }
            if (yi.HasError)
            {
                AlertManager.Instance.ShowAlert("アクションの開始に失敗しました", true);
                observer.OnError(yi.Error);
                yield break;
            }
            else if (!yi.HasResult || yi.Result == null)
            {
                // Covers cancellation as well as a null result.
                AlertManager.Instance.ShowAlert("アクションの開始に失敗しました", true);
                observer.OnError(new Exception("StartResult Is Null"));
                yield break;
            }

            var startResult = yi.Result;
            // A refused start drops the cached starting task, so the next attempt sends a fresh
            // request.
            if (!startResult.IsStartingSuccess)
            {
                FieldTaskManager.Instance.RemoveStartingTask(instanceId);

                // A refusal for recast shows the recast UI through CheckRecastTime instead of the
                // generic alert.
                if (startResult.IsNotYetReadyForRecast)
                {
                    this.CheckRecastTime();
                }
                else
                {
                    AlertManager.Instance.ShowAlert("アクションの開始に失敗しました", true);
                }
                // False is emitted without OnCompleted on this path.
                observer.OnNext(false);
                yield break;
            }
            else if (startResult.body == null)
            {
                AlertManager.Instance.ShowAlert("アクションの開始に失敗しました", true);
                observer.OnError(new Exception("StartResult Body Is Null"));
                yield break;
            }

            // Replaced only after a successful start with a body, so a failed attempt keeps the
            // previous finish stream.
            onFinishTaskAsObservable = currentTaskObject.CreateFinishTaskAsObservable();
            onFinishTaskAsObservable.Connect();

            currentTaskObject.OnTaskStart(startResult.body);
            //TaskObjectのイベントチェック等と同一のフレームでアニメーションの実行をしたい場合は、ここでExecuteTaskStartAsObservableを実行する。
            currentTaskObject.ExecuteTaskStartAsObservable();

            observer.OnNext(true);
            observer.OnCompleted();
        }

        /// <summary>
        /// Same pattern as the start coroutine, but only for scene objects, using the task code,
        /// and without starting the task animation.
        /// </summary>
        IEnumerator JoinTaskCoroutine(IObserver<bool> observer)
        {
            // A non-scene current object fails the observable right away.
            var sceneObject = currentTaskObject as Controllers.Quest.SceneTaskObjectBaseController;
            if (sceneObject == null)
            {
                observer.OnError(new Exception("TaskObject Is Not SceneObject"));
                yield break;
            }

            var instanceId = currentTaskObject.InstanceId;
            // A join already in flight for this instance is reused instead of sending another.
            var joinTask = FieldTaskManager.Instance.GetJoiningResult(instanceId);
            if (joinTask == null)
            {
                joinTask = FieldTaskManager.Instance.Join(instanceId, currentTaskObject.TaskCode);
            }

            var yi = joinTask.ToYieldInstruction();
            // Polls each frame until the join result, an error or cancellation; cancellation ends
            // in the null-result error.
            while (!yi.HasResult && !yi.IsCanceled && !yi.HasError)
            {
                yield return null;
            }
            if (yi.HasError)
            {
                AlertManager.Instance.ShowAlert("アクションの参加に失敗しました", true);
                observer.OnError(yi.Error);
                yield break;
            }
            else if (!yi.HasResult || yi.Result == null)
            {
                AlertManager.Instance.ShowAlert("アクションの参加に失敗しました", true);
                observer.OnError(new Exception("JoinResult Is Null"));
                yield break;
            }

            var joinResult = yi.Result;
            // A failed join clears both the cached join and the stored task code for the instance.
            if (!joinResult.IsJoiningSuccess)
            {
                //参加失敗
                FieldTaskManager.Instance.RemoveJoiningTask(instanceId);
                FieldTaskManager.Instance.RemoveTaskCode(instanceId);

                AlertManager.Instance.ShowAlert("アクションの参加に失敗しました", true);
                // Only done when the object has no task code yet.
                if (sceneObject.TaskCode == 0)
                {
                    //SpawnNotifyの処理が行われていないため
                    sceneObject.SpawnNotifySync();
                }
                observer.OnNext(false);
                yield break;
            }
            else if (joinResult.body == null)
            {
                AlertManager.Instance.ShowAlert("アクションの参加に失敗しました", true);
                observer.OnError(new Exception("JoinResult Body Is Null"));
                yield break;
            }

            // As in the start coroutine, the finish stream is connected before OnTaskJoin runs.
            onFinishTaskAsObservable = currentTaskObject.CreateFinishTaskAsObservable();
            onFinishTaskAsObservable.Connect();

            sceneObject.OnTaskJoin(joinResult.body);

            observer.OnNext(true);
            observer.OnCompleted();
        }


        /// <summary>
        /// Plays the end of the task, then applies the server's end result: status gains, event
        /// points, items and the object instance, and finally the collect animations and new item
        /// popups before calling onCompleted; errors go to onError.
        /// </summary>
        IEnumerator EndTaskCoroutine(Action onCompleted, Action<Exception> onError)
        {
            // The end handling and animation run before the end result is known, and also when
            // there is none.
            currentTaskObject.OnTaskEnd();
            currentTaskObject.ExecuteTaskEndAsObservable();

            // The cached end result is removed as it is taken, so a second TaskEnd for the same
            // instance finds nothing.
            var endTask = FieldTaskManager.Instance.GetEndResultAndRemove(currentTaskObject.InstanceId);
            //FLDTASKレスポンス済/プレイヤー側タスクの解決リクエストなし等の理由により、このタスクに解決受付がキャッシュされていない場合は処理を抜ける。
            if (endTask == null)
            {
                onCompleted();
                yield break;
            }

            // Polls each frame until the end result, an error or cancellation.
            var yi = endTask.ToYieldInstruction();
            while (!yi.HasResult && !yi.IsCanceled && !yi.HasError)
            {
                yield return null;
            }

            if (yi.HasError)
            {
				onError(yi.Error);
				yield break;
			}
			else if (!yi.HasResult || yi.Result == null)
			{
				onError(new Exception("TaskEndResponse Is Null"));
                yield break;
            }

            var taskResult = yi.Result;
            if (taskResult == null)
            {
                onError(new Exception("TaskEndResult Is Null"));
                yield break;
			}

			// The item arrays below are read through Length, so the server result has to supply
			// them as arrays, possibly empty.
			var objectInstance = taskResult.fieldObjectInstance;

			var statusGain = taskResult.statusGain;
			var obtainedCommodities = taskResult.obtainedCommodities;
			var obtainedIdentifiedItems = taskResult.obtainedIdentifiedItems;
			var obtainedMessageItems = taskResult.obtainedMessageItems;
			var advPoint = currentTaskObject.AdventPoint;
			// Ends up as the first item of the last non-empty array in the order commodities,
			// identified, message items; for example, one commodity and one message item leave the
			// message item's id.
			long? lastObtainedItemId = null;
			newItemList = new List<long>();
			
			if (statusGain != null)
			{
				var candy = statusGain.candy;
				var diamond = statusGain.diamond;
				var exp = statusGain.exp;
				var collectible = CollectibleManager.Instance;

				//キャンディは配布済みの報酬グループコードから表示種類を決める
				if (candy > 0)
				{
					// Non-candy field objects always use group 1; candy field objects use the
					// prize group code from TaskResolve times 3, so for example code 2 gives 6.
					var prizeGroup = (!currentTaskObject.FieldObject.IsCandy) ? 1 : currentTaskObject.PrizeGroupCode * 3;
					collectible.GetCandy(advPoint, candy, prizeGroup);
				}

				if (diamond > 0)
				{
					collectible.GetDiamond(advPoint, diamond);
				}

				if (exp > 0)
				{
					collectible.GetExp(advPoint, exp);
				}

				// The collect animations above come first; Execute then applies the gains.
				statusGain.Execute();
			}

			if (taskResult.obtainedEventPoint != 0)
	        {
				AlertManager.Instance.ShowAlert(string.Format("+{0}Pt", taskResult.obtainedEventPoint), false);
			}

			var itemManager = OwnedItemManager.Instance;
			// Each commodity is added, and items with no archive entry get one and become new
			// items for the popup chain.
			if (obtainedCommodities.Length > 0)
			{
				// Each non-empty array overwrites this id, so only one collect animation is shown
				// for the whole result.
				lastObtainedItemId = obtainedCommodities[0].itemId;
				foreach (var item in obtainedCommodities)
				{
					itemManager.GainCommodity(item);

					// The archive check runs per item, so a repeated id in the same result is
					// added to newItemList only once.
					if (itemManager.GetItemArchive(item.itemId) == null)
					{
						itemManager.GainItemArchive(new ItemArchive() {
							userAccountId = UserSettings.GetId(),
							itemId = item.itemId,
							ObtainedAt = item.ObtainedAt
						});

						//NewItem判定
						newItemList.Add(item.itemId);
					}
				}
			}

			if (obtainedIdentifiedItems.Length > 0)
			{
				lastObtainedItemId = obtainedIdentifiedItems[0].itemId;
				foreach (var item in obtainedIdentifiedItems)
				{
					itemManager.GainIdentified(item);

					if (itemManager.GetItemArchive(item.itemId) == null)
					{
						itemManager.GainItemArchive(new ItemArchive() {
							userAccountId = UserSettings.GetId(),
							itemId = item.itemId,
							ObtainedAt = item.ObtainedAt
						});

						//NewItem判定
						newItemList.Add(item.itemId);
					}
				}
			}

			if (obtainedMessageItems.Length > 0)
			{
				// Same gain and archive handling as above, but the archive time is the current
				// managed time, not a time from the item.
				lastObtainedItemId = obtainedMessageItems[0].itemId;
				// Read once, so every message item archived here shares the same timestamp.
				var datetime = DateTimeManager.Instance.GetManagedTime();
				foreach (var item in obtainedMessageItems)
				{
					itemManager.GainMessageItem(item);

					if (itemManager.GetItemArchive(item.itemId) == null)
					{
						itemManager.GainItemArchive(new ItemArchive() {
							userAccountId = UserSettings.GetId(),
							itemId = item.itemId,
							ObtainedAt = datetime
						});

						//NewItem判定
						newItemList.Add(item.itemId);
					}
				}
			}

			// The object instance from the result replaces the object's state only when present.
			if (objectInstance != null)
			{
				currentTaskObject.SetInstance(objectInstance);
			}

			//新規アイテムのポップアップ
			var endCustomBehaviour = !taskResult.callbackURLPath.IsNullOrEmpty()
				? currentTaskObject.GetComponent<IEndTaskCustom>()
				: null;
			// The custom end behaviour is looked up only when the result has a callback URL path,
			// and it runs only with at least one obtained item and when it does not skip this
			// result; it then owns completion through ProcessPostCollect.
			if (endCustomBehaviour != null && !endCustomBehaviour.IsSkipProcess(taskResult) && lastObtainedItemId != null)
			{
				CollectibleManager.Instance.GetItem<ItemModelAvailable>(
					advPoint, lastObtainedItemId.Value, 1, () =>
					{
						// When the custom behaviour hides the popup, the first new item is dropped
						// from the list.
						if (!endCustomBehaviour.IsShowNewItemPopup() && !newItemList.IsNullOrEmpty())
						{
							newItemList.RemoveAt(0);
						}
						endCustomBehaviour.ProcessPostCollect(taskResult, onCompleted);
					}
					, true
				);
			}
			else
			{
				// With no new items, completion runs first and the collect animation for the last
				// item, if any, plays with no callback.
				if (newItemList.Count == 0)
				{
					//アイテム取得演出の無い物は先に完了しておく
					onCompleted();
					// The animation still plays for items that were already archived.
					if (lastObtainedItemId != null)
					{
						CollectibleManager.Instance.GetItem<ItemModelAvailable>(advPoint, lastObtainedItemId.Value, 1, null, true);
					}
				}
				else
				{
					// During the new field tutorial, or with no item id, new items get no popup
					// and completion runs directly.
					if (lastObtainedItemId != null && !Tutorial.IsNewFieldTutorial())
					{
						CollectibleManager.Instance.GetItem<ItemModelAvailable>(
							advPoint, lastObtainedItemId.Value, 1, () =>
							{
								ShowNewItemPopup(onCompleted);
							}
							, true
						);
					}
					else
					{
						onCompleted();
					}
				}
			}
		}

		/// <summary>
		/// Shows new items one popup at a time: each popup's close opens the next, and only the
		/// last one calls onComplete; for example [10, 20] shows 10, then 20, then completes.
		/// </summary>
		private void ShowNewItemPopup(Action onComplete)
		{
			if (newItemList == null || newItemList.Count == 0)
			{
				onComplete();
				return;
			}

			// Camera movement is stopped while the popups show; this method does not re-enable it.
			CameraMoveManager.Instance.stopCameraMove = true;

			// Takes and removes the head of the list, so each recursion shows the next item.
			var itemId = newItemList[0];
			newItemList.RemoveAt(0);

			var popup = PopupManager.Instance.Create<NewItemPopup>(newItemPopupPrefab);
			// The count after removal decides whether this popup chains to another or finishes.
			if(newItemList.Count>0){
				popup.SetInfo(() => {
					ShowNewItemPopup(onComplete);
				}, itemId);
			}else{
				popup.SetInfo(onComplete,itemId);
			}
		}

        private void SpineReApply(Component component)
        {
            var anime = component.GetComponent<SkeletonAnimation>();
            if (anime != null)
            {
                var renderer = component.GetComponent<Renderer>();
                if (renderer != null)
                {
                    var shader = renderer.sharedMaterial.shader;
                    var shaderName = shader.name;
                    if ("Spine/Skeleton".Equals(shaderName))
                    {
                        shader = Shader.Find("Sprites/Default");
                        Observable.TimerFrame(1).Subscribe(_ =>
                        {
                            shader = Shader.Find("Spine/Skeleton");
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Synchronous counterpart of Instantiate for an object the field worker still holds: it
        /// clones replaceObjectPrefab with the same setup, but skips the level requirement check
        /// and the bundle load.
        /// </summary>
        private void ReplaceInstantiate(MappedFieldObject mappedInfo, FieldObject fieldObject, Action<TaskObjectBaseController> onCompleted = null)
        {
            // replaceObjectPrefab must have been set just before the call, as Instantiate does.
            var taskObject = Instantiate(replaceObjectPrefab);
            taskObject.Initialize(transform, fieldObject, mappedInfo);

            taskObject.OnTapAsObservalbe.SubscribeWithState(taskObject, (p, t) =>
            {
                onTapObject.OnNext(t);
            });

            if(taskObject.IsSceneObject)
            {
                var sceneObject = taskObject as Controllers.Quest.SceneTaskObjectBaseController;
                if(sceneObject != null)
                {
                    sceneObject.OnRecievedHelpRequestAsObservable
                               .Where(x => !x.IsAchieved())
                               .Subscribe(x => SetHelpBalloon(x));
                }
            }

            if (onCompleted != null)
            {
                onCompleted(taskObject);
            }

            // Counted at once, unlike asset bundle spawns, which count in their load callback.
            instantiatedNum++;
        }
    }
}
