using System;
using System.Linq;
using UniRx;
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controllers.Outing;
using Selririx.Pocoran.Triggers;
using Flush = Selririx.Pocoran.Manager.LogManager.Flush;
using Log = Selririx.Framework.Selector<
	Selririx.Pocoran.Manager.LogManager.Flush,
	Selririx.Pocoran.Manager.LogManager.CommentOut
>;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// Base for tap tasks placed on the field map. It holds the mapped data, recast state,
	/// requirements and participation, and raises the start, success, fail, end and finish
	/// notifications.
	/// </summary>
	public class TaskObjectBaseController : ActionObjectBaseController
	{
		#region protected field
		/// <summary>
		/// タスク開始通知用Subject.
		/// </summary>
		protected Subject<TaskObjectBaseController> onTaskStart;
		/// <summary>
		/// タスク成功通知用Subject.
		/// </summary>
		protected Subject<TaskObjectBaseController> onTaskSuccess;
		/// <summary>
		/// タスク失敗通知用Subject.
		/// </summary>
		protected Subject<TaskObjectBaseController> onTaskFail;
		/// <summary>
		/// タスク完了通知用Subject.
		/// </summary>
		protected Subject<TaskObjectBaseController> onTaskEnd;
		/// <summary>
		/// オブジェクト設定.
		/// </summary>
		[SerializeField]
		protected TaskObjectSetting taskObjectSetting;
		/// <summary>
		/// 消失ステートマシン.
		/// </summary>
		protected IDisposable disappearDisposable;

		#endregion
		#region private field
		NaviComponent navi;
		#endregion
		/// <summary>
		/// 問答無用で色を置き換え.
		/// </summary>
		protected static readonly Color NotEnoughColor = new Color(1f, 1f, 1f, 0.5f);

		/// <summary>
		/// Created up front, unlike the lazy subjects above, so FinishNotify and
		/// OnFinishTaskAsObservable always have a subject.
		/// </summary>
		protected readonly Subject<FinishTaskStatus> onFinishTask = new Subject<FinishTaskStatus>();
		/// <summary>
		/// コライダー.
		/// </summary>
		/// <value>コライダー.</value>
		Collider2D colliderInstance;
		/// <summary>
		/// バルーン出現位置.
		/// </summary>
		[SerializeField]
		private Vector3 balloonPoint = new Vector3(0, 4);

		OutingItemRequireLevelDisplayController levelDisplay;
		/// <summary>
		/// コライダー.
		/// </summary>
		/// <value>コライダー.</value>
		public virtual Collider2D Collider
		{
			get
			{
				// Cached on first use. A destroyed collider compares equal to null and is fetched
				// again.
				if (colliderInstance == null)
				{
					colliderInstance = GetComponent<Collider2D>();
				}
				return colliderInstance;
			}
		}

		/// <summary>
		/// このオブジェクトのタップを許可するかどうか.
		/// </summary>
		/// <value><c>true</c> if tap enable; otherwise, <c>false</c>.</value>
		public virtual bool TapEnable
		{
			get
			{
				return Collider.enabled;
			}
			set
			{
				Collider.enabled = value;
			}
		}

		/// <summary>
		/// このオブジェクトの状態を表示にするかどうか.
		/// </summary>
		/// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
		public virtual bool Visible
		{
			get
			{
				return renderer.enabled;
			}
			set
			{
				renderer.enabled = value;
			}
		}

		/// <summary>
		/// フィールドオブジェクト.
		/// </summary>
		/// <value>フィールドオブジェクト.</value>
		public FieldObject FieldObject
		{
			get;
			protected set;
		}

		/// <summary> 
		/// マップ上に配置された、このフィールドオブジェクト固有のインスタンス
		/// </summary>
		public MappedFieldObject MappedInfo
		{
			get;
			protected set;
		}


		/// <summary>
		/// フィールドオブジェクトID.
		/// </summary>
		public long Id
		{
			get
			{
				return FieldObject.id;
			}
		}

		/// <summary>
		/// マップ上に配置された、このフィールドオブジェクト固有のIDを使って、特定のマップに配置されたフィールドオブジェクトをユニークに指定します
		/// </summary>
		public long MappedId
		{
			get
			{
				return MappedInfo.mappedFieldObjectId;
			}
		}

		/// <summary>
		/// フィールドオブジェクトインスタンスID.
		/// </summary>
		/// <value>The instance identifier.</value>
		public long InstanceId
		{
			get;
			set;
		}
		/// <summary>
		/// タスクコード.
		/// </summary>
		public long TaskCode
		{
			get;
			set;
		}
		/// <summary>
		/// リキャストタイム.
		/// </summary>
		public RecastTime RecastTime
		{
			get;
			set;
		}
		/// <summary>
		/// 報酬抽選グループコード.
		/// </summary>
		public int PrizeGroupCode
		{
			get;
			set;
		}
		/// <summary>
		/// 追加で必要な手数.
		/// </summary>
		public int AdditionalRequiredNum
		{
			get;
			set;
		}

		public bool Multiple
		{
			get
			{
				// One or more extra steps makes this a multi-step task; zero or negative counts as
				// single.
				return AdditionalRequiredNum > 0;
			}
		}
		/// <summary>
		/// タスクの有効期限.
		/// </summary>
		/// <value>期限日のDateTime</value>
		public DateTime ExpiredAt
		{
			get;
			set;
		}

		/// <summary>
		/// 役に立たないと報告する必要があるかどうか.
		/// </summary>
		/// <value><c>true</c> if required fail report; otherwise, <c>false</c>.</value>
		public virtual bool RequiredStart
		{
			get
			{
				return true;
			}
		}

		public virtual bool LightResolve
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// タスク開始時の通知を得ます.
		/// </summary>
		public IObservable<TaskObjectBaseController> OnTaskStartAsObservable
		{
			get
			{
				return onTaskStart ?? (onTaskStart = new Subject<TaskObjectBaseController>());
			}
		}

		/// <summary>
		/// タスク成功時の通知を得ます.
		/// </summary>
		public IObservable<TaskObjectBaseController> OnTaskSuccessAsObservable
		{
			get
			{
				return onTaskSuccess ?? (onTaskSuccess = new Subject<TaskObjectBaseController>());
			}
		}

		/// <summary>
		/// タスク失敗時の通知を得ます.
		/// </summary>
		public IObservable<TaskObjectBaseController> OnTaskFailAsObservable
		{
			get
			{
				return onTaskFail ?? (onTaskFail = new Subject<TaskObjectBaseController>());
			}
		}

		/// <summary>
		/// タスク完了時の通知を得ます.
		/// </summary>
		public IObservable<TaskObjectBaseController> OnTaskEndAsObservable
		{
			get
			{
				return onTaskEnd ?? (onTaskEnd = new Subject<TaskObjectBaseController>());
			}
		}
		/// <summary>
		/// タスク成否通知.
		/// </summary>
		/// <value>The on finish task as observable.</value>
		public IObservable<FinishTaskStatus> OnFinishTaskAsObservable
		{
			get
			{
				return onFinishTask;
			}
		}

		/// <summary>
		/// タスクを放棄した時にサーバに通知するかどうか.
		/// </summary>
		/// <value><c>true</c> if required fail request; otherwise, <c>false</c>.</value>
		public virtual bool RequiredFailRequest
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// 演出的に開くのか、役立つように点滅するのかを返します.
		/// </summary>
		/// <value>The availability type.</value>
		public virtual TaskAvailabilityType AvailabilityType
		{
			get
			{
				return TaskAvailabilityType.None;
			}
		}

		/// <summary>
		/// 共通のRecastTimeかどうか.
		/// </summary>
		/// <value><c>true</c> if has common recast time; otherwise, <c>false</c>.</value>
		public virtual bool HasCommonRecastTime
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// バルーンを表示するポイントです.
		/// </summary>
		public virtual Vector3 BalloonPoint
		{
			get
			{
				return transform.position + balloonPoint;
			}
		}

		/// <summary>
		/// 出現ポイントです
		/// </summary>
		public virtual Vector3 AdventPoint
		{
			get
			{
				return transform.position;
			}
		}
		/// <summary>
		/// クエストに挑む必要のあるアイテムかどうかを返します.
		/// </summary>
		public virtual long RequiredQuestId
		{
			get
			{
				return 0;
			}
		}

		/// <summary>
		/// 要求クエストクリア検証済みかどうか.
		/// </summary>
		/// <value><c>true</c> if this instance is verified required quest; otherwise, <c>false</c>.</value>
		public bool IsVerifiedRequiredQuest
		{
			get;
			set;
		}

		/// <summary>
		/// 単発の場合のポイント不足エラーのポップアップを行わない
		/// </summary>
		/// <value> true : ポイント不足のエラーポップアップは出ないが、クライアントでのチェックは行う / false : ポイント不足のエラーポップアップは出る
		/// <c>true</c> if disable point error popup; otherwise, <c>false</c>.</value>
		public virtual bool DisablePointErrorPopup
		{
			get
			{
				return false;
			}
		}

		#region implemented abstract members of ActionObjectBaseController
		protected override void PlayAnimation(OutingPlayerController player, ParticipationInfo participationInfo, bool inplay)
		{
			FinishNotify(true, "accomplished");
		}
		#endregion

		#region public method
		/// <summary>
		/// オブジェクト生成時の処理.
		/// </summary>
		/// <param name="parent">生成時の親指定.</param>
		/// <param name="fieldObject">フィールドオブジェクト.</param>
		/// <param name="mappedFieldObject">マップ上での配置情報.</param>
		public virtual void Initialize(Transform parent, FieldObject fieldObject, MappedFieldObject mappedFieldObject)
		{
			FieldObject = fieldObject;
			MappedInfo = mappedFieldObject;
			InstanceId = mappedFieldObject.fieldObjectInstanceId;
			if (navi == null)
			{
				navi = GetOrAddComponent<NaviComponent>(gameObject);
			}
			navi.SetTargetId("item_" + fieldObject.id);
			// When WorldPositionStays is true, the position the object already has in the scene is
			// kept.
			if (taskObjectSetting.WorldPositionStays == false)
			{
				transform.position = mappedFieldObject.position;
			}
			// Rotation about the y axis is set before SetParent, which by default keeps the world
			// pose.
			transform.localRotation = Quaternion.AngleAxis(mappedFieldObject.rotation, new Vector3(0, 1, 0));
			transform.SetParent(parent);
			if (taskObjectSetting.SetAllObstacle)
			{
				// Every child obstacle is registered, and the obstacle UpdateObstacle returns gets
				// the same enabled state as the child.
				var obstacles = GetComponentsInChildren<NavMeshObstacle>();
				foreach (var obstacle in obstacles)
				{
					var removedTmp = FieldMapController.Instance.UpdateObstacle(obstacle.gameObject.GetInstanceID(), obstacle);
					removedTmp.enabled = obstacle.enabled;
				}
			}
			else
			{
				if (NavMeshObstacle != null)
				{
					FieldMapController.Instance.UpdateObstacle(NavMeshObstacle.gameObject.GetInstanceID(), NavMeshObstacle);
				}
			}
			// The sorting order uses the mapped z, not the transform's. For example, y = 2 and z =
			// 0.5 give -200 + 50 = -150.
			SetSortingOrder(-(int)(transform.position.y * 100) + (int)(mappedFieldObject.z * 100));

			// RecastTime must be set before UpdateRequirementStatus, which reads it. An end time
			// of MinValue here destroys the object.
			SetRecastTime(new RecastTime(mappedFieldObject.lastActionedAt, mappedFieldObject.recastAt, fieldObject.IsRecastable), mappedFieldObject.now);
			UpdateRequirementStatus();
			Initialize();
		}
		/// <summary>
		/// リキャストタイム終了と条件が満たされているかどうかを元に、状態を更新.
		/// </summary>
		/// <returns><c>true</c>, if requirement status was updated, <c>false</c> otherwise.</returns>
		public virtual bool UpdateRequirementStatus()
		{
			var now = ApplicationMonoBehaviour<DateTimeManager>.Instance.GetManagedTime();
			// Recast is checked first, so an object still recasting shows as not enough even with
			// no requirement.
			var isRecastEnd = RecastTime.IsEnd(now);
			//リキャスト中
			if (!isRecastEnd)
			{
				SetNotEnough();
				return false;
			}

			var requirement = FieldObject.requirement;
			if (requirement == null)
			{
				SetEnough();
				return true;
			}
			var userData = ApplicationMonoBehaviour<UserDataManager>.Instance;
			if (!userData.IsEnoughLevel(requirement.levelCapacity))
			{
				SetNotEnough();
				return false;
			}
			else
			{
				SetEnough();
				return true;
			}
		}
		public void DisplayRequiredLevelOrUpdate(OutingItemRequireLevelDisplayController requireLevelDisplayPrefab, RectTransform requireLevelDisplay, long currentLevel)
		{
			// Requires FieldObject.requirement to be non-null. For example, capacity 12 at level
			// 10 gives diff 2. A new display is made only for a diff of 1 to 3, but an existing
			// one is updated with any diff.
			var levelCapacity = FieldObject.requirement.levelCapacity;
			var diff = levelCapacity - currentLevel;
			if (levelDisplay != null)
			{
				levelDisplay.SetInfoOrDestroy(diff);
			}
			else if (diff > 0 && diff < 4)
			{
				if (levelDisplay == null)
				{
					levelDisplay = OutingItemRequireLevelDisplayController.Create(requireLevelDisplayPrefab, transform, requireLevelDisplay, diff);
				}
				levelDisplay.SetInfoOrDestroy(diff);
			}
		}
		#endregion

		/// <summary>
		/// プレイヤーの最寄りの列隊有効ポイントを計算し、現在位置に対して、セットします.
		/// </summary>
		/// <param name="worldPos">World position.</param>
		public override void SetCurrentActionPoint(Vector3 worldPos)
		{
			var playerController = OutingPlayerManager.Instance.PlayerController;
			actionPoints.SetCurrent(playerController.CurrentPosition);

		}

		/// <summary>
		/// 離したときのイベントを設定.
		/// </summary>
		protected override void SetPointerUpEvent()
		{
			//直接のせたときにRecastTimeが設定されていないので、
			//タスク実行後にリキャストが終了した場合に、
			//おけないものはおけなくしとかないとおかしくなる
			var observablePointerUpTrigger = GetOrAddComponent<UniRx.Triggers.ObservablePointerUpTrigger>(gameObject);
			observablePointerUpTrigger
				.OnPointerUpAsObservable()
					.Subscribe(_ => UpdateRequirementStatus());
		}

		/// <summary>
		/// 置けるよ.
		/// </summary>
		public virtual void SetEnough()
		{ 
			SetColor(DefaultColor);
		}
		/// <summary>
		/// 置けないよ.
		/// </summary>
		public virtual void SetNotEnough()
		{
			SetColor(NotEnoughColor);
		}

		/// <summary>
		/// インスタンスの差し替え.
		/// 報酬取得時に必要.
		/// </summary>
		/// <param name="newInstance">New instance.</param>
		public void SetInstance(FieldObjectInstance newInstance)
		{
			InstanceId = newInstance.id;
			SetRecastTime(new RecastTime(newInstance.lastActionedAt, newInstance.recastAt, FieldObject.IsRecastable), newInstance.now);
		}

		/// <summary>
		/// サーバからのRecastTimeＰＵＳＨを受け取り、リキャストタイムを設定.
		/// </summary>
		/// <param name="recastTime">データベース上のリキャストタイム.</param>
		/// <param name="now">データベース上の現在の時間.</param>
		public virtual void SetRecastTime(RecastTime recastTime, System.DateTime now)
		{
			RecastTime = recastTime;
			// An end time of MinValue marks the object as lost: it is locked and destroyed. A
			// running recast is registered for timing; one that has already ended needs nothing.
			if (recastTime.endTime == System.DateTime.MinValue)
			{
				IsLock = true;
				OnTaskLoss();
			}
			else if (!RecastTime.IsEnd(now))
			{
				//リキャストタイマーに加える
				ApplicationMonoBehaviour<RecastTimeManager>.Instance.Add(this);
			}
		}

		/// <summary>
		/// 指定したLVを満たしているかどうか.
		/// </summary>
		/// <returns><c>true</c> if is enough level the specified level; otherwise, <c>false</c>.</returns>
		/// <param name="level">Level.</param>
		public bool IsEnoughLevel(long level)
		{
			// False before Initialize, while no field object is set.
			if (FieldObject == null)
			{
				return false;
			}
			var requirement = FieldObject.requirement;
			if (requirement == null)
			{
				return true;
			}
			var contantLevel = requirement.levelCapacity;
			// Inclusive: a capacity of 5 is met at level 5.
			return contantLevel <= level;

		}
		/// <summary>
		/// 参加中かどうか.
		/// </summary>
		/// <returns><c>true</c>, if progress was ised, <c>false</c> otherwise.</returns>
		public virtual bool IsProgress()
		{
			return participationInfoList.Count > 0;
		}

		/// <summary>
		/// 招集プレイヤーかどうか.
		/// </summary>
		/// <returns><c>true</c>, if help was ised, <c>false</c> otherwise.</returns>
		public virtual bool IsHelp()
		{
			return Multiple && IsProgress();
		}

		/// <summary>
		/// ポイント要求を持っているかどうか.
		/// </summary>
		/// <returns><c>true</c>, if point requirement was hased, <c>false</c> otherwise.</returns>
		public virtual bool HasPointRequirement()
		{
			// A missing point requirement or a zero amount counts as none.
			return MappedInfo.requiredEventPoint != null && MappedInfo.requiredEventPoint.amount > 0;
		}
		/// <summary>
		/// キャンディ、ダイア、ポイントのいずれかの要求を持っているかどうか.
		/// </summary>
		/// <returns><c>true</c>, if candy or diamond or point requirement was hased, <c>false</c> otherwise.</returns>
		public virtual bool HasCandyOrDiamondOrPointRequirement()
		{
			// Requires a non-null requirement, unlike IsEnoughLevel.
			return FieldObject.requirement.candy > 0 || FieldObject.requirement.diamond > 0 || HasPointRequirement();
		}

		/// <summary>
		/// アイテムを要求しているかどうか.
		/// </summary>
		/// <returns><c>true</c>, if item requirement was hased, <c>false</c> otherwise.</returns>
		public virtual bool HasRequiredItem()
		{
			var requiredItems = FieldObject.requirement.requiredItems;
			return requiredItems != null && requiredItems.Count > 0;
		}

		/// <summary>
		/// マストスタッフを要求しているかどうか.
		/// </summary>
		/// <returns><c>true</c>, if outfit requirement was hased, <c>false</c> otherwise.</returns>
		public virtual bool HasOutfitRequirement()
		{
			return MappedInfo.outfitRequirement != null && MappedInfo.outfitRequirement.gachaSeries.Count > 0;
		}
		/// <summary>
		/// クエスト参加を要求しているかどうか.
		/// </summary>
		/// <returns><c>true</c>, if required quest was hased, <c>false</c> otherwise.</returns>
		public virtual bool HasRequiredQuest()
		{
			var requiredQuestId = RequiredQuestId;
			return requiredQuestId > 0 && !IsVerifiedRequiredQuest;
		}
		/// <summary>
		/// キャンディが必要.
		/// </summary>
		/// <returns>The candy requirement.</returns>
		public virtual long GetCandyRequirement()
		{
			return FieldObject.requirement.candy;
		}

		/// <summary>
		/// ダイアが必要.
		/// </summary>
		/// <returns>The diamond requirment.</returns>
		public virtual long GetDiamondRequirment()
		{
			return FieldObject.requirement.diamond;
		}

		/// <summary>
		/// アイテムが必要.
		/// </summary>
		/// <returns>The required item identifier.</returns>
		public virtual long GetRequiredItemId()
		{
			// Only the first required item is returned; call this only when HasRequiredItem is
			// true.
			return FieldObject.requirement.requiredItems[0].itemId;
		}

		/// <summary>
		/// 演出上出現しているか、リキャスト上あるかどうか.The is enable.
		/// </summary>
		/// <returns><c>true</c>, if enable was ised, <c>false</c> otherwise.</returns>
		public virtual bool IsEnable()
		{
			// Counts as enabled if either visible or tappable.
			return renderer.enabled || Collider.enabled;
		}
		/// <summary>
		/// タップを可能にして、見た目を出す.
		/// </summary>
		public virtual void Enable()
		{
			TapEnable = true;
			Visible = true;
			//オブジェクトレイヤー上も歩けなくす
			if (NavMeshObstacle != null)
			{
				// Mirrors Disable, which removes the same obstacle by instance id.
				FieldMapController.Instance.UpdateObstacle(NavMeshObstacle.gameObject.GetInstanceID(), NavMeshObstacle);
			}
		}
		/// <summary>
		/// タップを不可能にして、見た目を消す.
		/// </summary>
		public virtual void Disable()
		{
			TapEnable = false;
			Visible = false;
			//オブジェクトレイヤー上も歩けるようにする
			if (NavMeshObstacle != null)
			{
				FieldMapController.Instance.RemoveObstacle(NavMeshObstacle.gameObject.GetInstanceID());
			}
		}



		/// <summary>
		/// 失敗ならfalseを通知.
		/// </summary>
		public virtual void FinishNotify(bool isSuccess, string statusValue = "accomplished")
		{
			// Tasks can pass their own status string; the kite task sends its score-based
			// ApiParam.
			onFinishTask.OnNext(new FinishTaskStatus(isSuccess, statusValue));
		}
		/// <summary>
		/// 条件を満たしたときに通知.
		/// </summary>
		/// <returns>The finish task as observable.</returns>
		public virtual IConnectableObservable<FinishTaskStatus> CreateFinishTaskAsObservable()
		{
			// Only finishes while this client is joined by TaskCode, or participating, pass. A
			// single value is taken and kept by PublishLast, so late subscribers still get it, and
			// nothing flows until Connect is called.
			return onFinishTask
				.Where(_ => FieldTaskManager.Instance.IsJoining(TaskCode) || IsParticipating)
					.FirstOrDefault()
					.PublishLast();
		}
		/// <summary>
		/// タスク開始時の外部通知を行います.
		/// PublishLastなどと合わせて、遅延評価したくない場合に使用します。
		/// </summary>
		public void ExecuteTaskStartAsObservable()
		{
			// The subjects are created only when an observable is read, so with no subscriber this
			// does nothing.
			if (onTaskStart != null)
			{
				onTaskStart.OnNext(this);
			}
		}

		/// <summary>
		/// タスク成功時の外部通知を行います.
		/// PublishLastなどと合わせて、遅延評価したくない場合に使用します。
		/// </summary>
		public void ExecuteTaskSuccessAsObservable()
		{
			if (onTaskSuccess != null)
			{
				onTaskSuccess.OnNext(this);
			}
		}

		/// <summary>
		/// タスク失敗時の外部通知を行います.
		/// PublishLastなどと合わせて、遅延評価したくない場合に使用します。
		/// </summary>
		public void ExecuteTaskFailAsObservable()
		{
			if (onTaskFail != null)
			{
				onTaskFail.OnNext(this);
			}
		}

		/// <summary>
		/// タスク完了時の外部通知を行います.
		/// PublishLastなどと合わせて、遅延評価したくない場合に使用します。
		/// </summary>
		public void ExecuteTaskEndAsObservable()
		{
			if (onTaskEnd != null)
			{
				onTaskEnd.OnNext(this);
			}
		}

		/// <summary>
		/// 参加をローカルキャラ状態に追加.
		/// </summary>
		public virtual void Participate()
		{
			// Participation is recorded against the local Photon player at the current action
			// point.
			AddParticipation(new ParticipationInfo(GetCurrentActionPoint(), PhotonNetwork.player));
		}

		/// <summary>
		/// 参加をローカルキャラ状態から削除.
		/// </summary>
		public virtual void BreakAway()
		{
			RemoveParticipation(PhotonNetwork.player);
		}



		#region callback method
		/// <summary>
		/// タスク準備時のコールバック.
		/// </summary>
		/// <param name="prepare">スポーン｜ゲートタイル｜ボックスからタスクに挑む際の情報.</param>
		public virtual void OnTaskPrepare(FieldTaskPrepareResponse prepare)
		{

		}
		/// <summary>
		/// 利用可能判定のコールバック.
		/// </summary>
		/// <param name="status">レスポンス.</param>
		public virtual void OnAvailabilityStatus(AvailabilityStatusResponse status)
		{
			// A popup is shown only when some check fails; full success does nothing here.
			if (!status.IsAllCheckSuccess)
			{
				//モーダルで出す
				PopupManager.Instance.CreateTaskAvailabilityPopup(status, null);
			}
		}
		/// <summary>
		/// タスク開始時のコールバック.
		/// </summary>
		public virtual void OnTaskStart(FieldTaskStartingInfo startingInfo)
		{
			// Start data is stored before OnTaskStart(), so overrides of the parameterless method
			// can read it.
			PrizeGroupCode = startingInfo.prizeGroupCode;
			TaskCode = startingInfo.taskCode;
			ExpiredAt = startingInfo.expiredAt;
			OnTaskStart();
		}
		/// <summary>
		/// タスク開始時のコールバック.
		/// </summary>
		public virtual void OnTaskStart()
		{
			Participate();
		}

		/// <summary>
		/// ●タスク成功時のコールバック
		/// </summary>
		/// <param name="onComplete">成功演出完了時の通知.</param>
		public virtual void OnTaskSuccess(System.Action onComplete)
		{
			onComplete();
		}

		/// <summary>
		/// ●タスク失敗時のコールバック
		/// </summary>
		/// <param name="onComplete">失敗演出完了時の通知.</param>
		public virtual void OnTaskFail(System.Action onComplete)
		{
			OutingPlayerManager.Instance.PlayerController.SetAnimationKeySync(
				"Che!",  
				false);
			// onComplete is called 10 frames after starting the synced animation, not when the
			// animation ends.
			Observable.TimerFrame(10)
				.Subscribe(_ =>
				{
					onComplete();
				});
		}
		/// <summary>
		/// ●タスク中断時のコールバック
		/// </summary>
		/// <param name="onComplete">中断演出完了時の通知.</param>
		public virtual void OnTaskAbort(System.Action onComplete)
		{
			onComplete();
		}
		/// <summary>
		/// ●タスク終了時のコールバック
		/// </summary>
		public virtual void OnTaskEnd()
		{

			// Removes the local player's participation, which IsProgress and the appearance
			// switcher watch.
			BreakAway();
		}
		/// <summary>
		/// ●タスクロス発生時のコールバック
		/// </summary>
		public virtual void OnTaskLoss()
		{
			// The obstacle is removed before Destroy so the field map does not keep a blocker for
			// an object that is gone.
			if (NavMeshObstacle != null)
			{
				FieldMapController.Instance.RemoveObstacle(NavMeshObstacle.gameObject.GetInstanceID());
			}
			Destroy(gameObject);
		}

		/// <summary>
		/// ●リキャスト開始時のコールバック
		/// </summary>
		public virtual void OnRecastStart()
		{
			// Recasting objects are shown half transparent until OnRecastEnd.
			SetNotEnough();
		}

		/// <summary>
		/// ●リキャスト終了時のコールバック
		/// </summary>
		public virtual void OnRecastEnd()
		{
			SetEnough();
		}
		#endregion
	}
}
