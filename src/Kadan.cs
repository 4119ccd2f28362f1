/*
 * Runs one flower bed: it tracks the bed's growth stage (nothing, seed, sapling, leaves, bloom),
 * spawns the seed object and sends taps to the matching popup. Initialize stores the FlowerBed
 * data, calls Refresh to rebuild the seed and status from it, registers with KadanManager and
 * hooks taps. It then starts a one-second timer that moves sapling to leaves and leaves to bloom
 * once estimatedAt has passed. Every status change goes through SetStatus, which also sets the
 * Navi target and, at bloom in the player's own scene, arms harvesting. An estimatedAt of
 * DateTime.MaxValue means there is no deadline, and such a deadline never counts as expired.
 */
using System;
using System.Linq;
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Brains;
using UniRx;
using Selririx.Pocoran.Triggers;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Controller;

public class Kadan : CustomMonoBehaviour
{
    // OwnItemId
    public long ownedItemId;

    // 花壇のオブジェクト
    public Collider2D kadanCollider;
    public Renderer kadanRenderer;

    // 自身のの花壇情報
    [HideInInspector]
    public FlowerBed userFlowerBed;

    // 自身で保有しているインスタンスSeed
    [HideInInspector]
    public Seed seed;

    // 今の状態
    public string status;

    // Seedの生成
    public static readonly string NOTHING = "nothing";
    /// <summary>
    /// These strings are compared with the growingStatus read from FlowerBed data, which Refresh
    /// passes straight to SetStatus, so the two must use the same values.
    /// </summary>
    public static readonly string SEED = "seed";
    public static readonly string SAPLING = "sapling";
    public static readonly string LEAVES = "leaves";
    public static readonly string BLOOM = "bloom";

    // SeedのID
    private long seedId;

    // 生成予定時間
    private DateTime estimatedAt = DateTime.MaxValue;
    // 花壇に付く水滴のインスタンス
    private GameObject instanseWateringDrop = null;

    // 自身に保有するNavi
    NaviComponent navi;

    // 花開くタイミング以外の判定停止用
    public bool isStopKadanIntervalCheck = false;

    /// <summary>
    /// Refresh runs before registration and tap hookup, so status and seed are already set when the
    /// first tap or timer tick arrives.
    /// </summary>
    public void Initialize( FlowerBed userFlowerBed )
	{
        this.userFlowerBed = userFlowerBed;
        this.isStopKadanIntervalCheck = false;

        // 花壇の更新
        Refresh( userFlowerBed );

        // Kadanマネージャーの登録
        SingletonMonoBehaviour<KadanManager>.Instance.Add(this);
        Touched();

        // 1秒ごとに成長の判定を行う
        Observable.Interval(TimeSpan.FromSeconds(1))
             .Where(_ => this.IsExpireEstimatedAt() && this.seed != null && isStopKadanIntervalCheck == false)
             .Subscribe(_ =>
             {
                 if (status == SAPLING)
                 {
                     SetStatus(LEAVES);
                     seed.SetStatus(LEAVES);
                     // Resetting the deadline keeps the leaves stage from blooming on the next
                     // tick; it waits until a new FlowerBed brings a fresh deadline through
                     // Refresh.
                     estimatedAt = DateTime.MaxValue;
                     // Reaching leaves shows a water drop again, so CanWatering accepts the bed in
                     // this stage.
                     SetWateringDrop();
                 }
                 else if (status == LEAVES)
                 {
                     SetStatus(BLOOM);
                     seed.SetStatus(BLOOM);
                 }
             }).AddTo(this);
    }

    public void Refresh(FlowerBed userFlowerBed)
    {
        // 花壇の初期化
        if (seed != null)
        {
            // Any seed object already shown is destroyed first, so Refresh can be called again
            // without leaving duplicates.
            Destroy(seed.gameObject);
        }

        this.userFlowerBed = userFlowerBed;

        // DBに保存できるのは自身の花壇のみ
        if (ColomeUtil.IsMyScene())
        {
            // The bed data is written to user data only in the player's own scene; in other scenes
            // it is only shown.
            ApplicationMonoBehaviour<UserDataManager>.Instance.SetFlowerBed(userFlowerBed);
        }

        // A null bed or a seedId of 0 both mean an empty bed.
        if (userFlowerBed == null || userFlowerBed.seedId == 0)
        {
            seed = null;
            SetStatus(NOTHING);
            estimatedAt = DateTime.MaxValue;

            // 水やりをしていない時で、水滴が付いたオブジェクトが存在していたら
            if (instanseWateringDrop != null)
            {
                // 水滴を削除
                Destroy(instanseWateringDrop);
            }

        }
        else
        {
            // 現状データベースからの取得分をセットして生成しない場合
            estimatedAt = userFlowerBed.EstimatedAt;
            string dbStatus = userFlowerBed.growingStatus;

            // 最後の判定 DBのステータスがLeaveしてたら時間が過ぎているかどうか判定する
            if (dbStatus == LEAVES) {
                // For example, stored status leaves with a deadline 5 seconds in the past loads
                // straight as bloom instead of waiting for the timer.
                if (IsExpireEstimatedAt()) {
                    dbStatus = BLOOM; 
                }
            }

            // Status is set before the seed object exists; at seed it already adds the water drop.
            SetStatus(dbStatus);

            // The seed prefab is created only after KadanManager has cached it under this seedId,
            // so the seed field stays null until then.
            CoroutineCommon.WaitForCondition(() => SingletonMonoBehaviour<KadanManager>.Instance.prefabSeedCacheMap.ContainsKey(userFlowerBed.seedId), () =>
            {
                var prefabSeed = SingletonMonoBehaviour<KadanManager>.Instance.prefabSeedCacheMap[userFlowerBed.seedId];
                seed = Instantiate(prefabSeed);
                // The seed becomes a sibling of the bed under the same parent, not its child;
                // false keeps the prefab's local position.
                seed.transform.SetParent(this.transform.parent.transform, false);

                seed.SetStatus(dbStatus);

                // Whenever the bed's sortingOrder changes, the seed and any water drop are given
                // the same order so they draw together with the bed.
                kadanRenderer.ObserveEveryValueChanged(x => x.sortingOrder).Subscribe(x =>
                {
                    if (this.seed != null) this.seed.SetSortingOrder(x);

                    // 水滴が存在していたら
                    if (this.instanseWateringDrop != null)
                    {
                        // 水滴のレイヤーを直す
                        var spriteRenderer = this.instanseWateringDrop.GetComponent<SpriteRenderer>();
                        if (spriteRenderer != null)
                        {
                            spriteRenderer.sortingOrder = this.kadanRenderer.sortingOrder;
                        }
                    }
                }).AddTo(this.gameObject);
            });
        }

    }

    #region Touch

    /// <summary>
    /// Taps are ignored in someone else's garden and in edit scenes. Otherwise the first check that
    /// passes picks the popup: planting, then watering, then the growth timer.
    /// </summary>
    private void Touched()
    {
        // 他人の花壇と編集画面ではタッチを受け付けない
        if (ColomeUtil.IsOthersScene()) return;
        if (ColomeUtil.IsEditScene()) return;

        kadanCollider.OnPointerClickEventAsObservable()
            .Subscribe(_ =>
            {
                if (CanSeeding())
                {
                    SingletonMonoBehaviour<KadanManager>.Instance.ShowKadanPopup(this);
                }
                else if (CanWatering())
                {
                    SingletonMonoBehaviour<KadanManager>.Instance.ShowWateringPopup(this);
                }
                else if (CanShowTimer())
                {
                    SingletonMonoBehaviour<KadanManager>.Instance.ShowTimerPopup(this, estimatedAt);
                }
            })
            .AddTo(this);
    }

    #endregion

	#region Harvest

	private void TouchedFlower()
	{
		// The harvest hook waits until both the seed object and its flower trigger exist, then
		// calls KadanManager.Harvest when the trigger fires.
		CoroutineCommon.WaitForCondition(() => this.seed != null && this.seed.flowerTrigger != null, () =>
		{
			seed.flowerTrigger.OnRendererEnterAsObservable().Subscribe(_ =>
			{
				// 収穫時の処理開始
				SingletonMonoBehaviour<KadanManager>.Instance.Harvest(this);
			}).AddTo(this);
		});
    }

    public void SetSeeding(Seed prefabSeed, GameObject kadanWateringDrop)
    {
        // Creation waits one frame. The prefab is created as a sibling of the bed and a water drop
        // is added; the status field is not changed here.
        CoroutineCommon.WaitForOneFrame(() =>
        {
            this.seed = UnityEngine.Object.Instantiate(prefabSeed);
            this.seed.transform.SetParent(this.transform.parent.transform, false);

            this.SetWateringDrop();
        });
    }


    public void SetWatering()
    {
        // 水滴が付いたオブジェクトが存在していたら
        if (instanseWateringDrop != null)
        {
            // 水滴を削除
            UnityEngine.Object.Destroy(instanseWateringDrop);
        }

        if (status == SEED)
        {
            // Only the seed object is moved to sapling; this bed's own status field is left as it
            // is.
            seed.SetStatus(SAPLING);
        }
    }

	public void SetHarvest()
	{
        // Harvest Seed
        UnityEngine.Object.Destroy(this.seed.gameObject);
	}

    #endregion

	#region Judge Methods

	public bool CanSeeding()
	{
		// ガーデンのステートがアイドルでなければ早期Return
		if (!SingletonMonoBehaviour<GardenBrain>.Instance.fsm.IsIdle()) return false;

		// 今の状態が何もない状態で「かつ」花壇にSeedがなければ(null)植えることが可能
		return status == NOTHING && seed == null;
	}

	/// <summary>水やりが可能か</summary>
	public bool CanWatering()
	{
		// ガーデンのステートがアイドルでなければ早期Return
		if (!SingletonMonoBehaviour<GardenBrain>.Instance.fsm.IsIdle()) return false;

		// 花壇インスタンスが存在しなければ早期Return
		if (seed == null) return false;

		// 現状態が種か新芽でなければ早期Return
		if (status != SEED && status != LEAVES) return false;

        // The water drop is the marker that watering is still needed; once SetWatering removes it,
        // the bed can't be watered again until a new drop appears.
        if (instanseWateringDrop == null) return false;

		return true;
	}

	/// <summary>収穫が可能か</summary>
	public bool CanHarvest()
	{
		// ガーデンのステートがアイドルでなければ早期Return
		if (!SingletonMonoBehaviour<GardenBrain>.Instance.fsm.IsIdle()) return false;

		// 現状態が開花でなければ早期Return
		if (status != BLOOM || !IsExpireEstimatedAt()) return false;

		return true;
	}

	/// <summary>進行時間を確認できるかどうか</summary>
	public bool CanShowTimer()
	{
		// ガーデンのステートがアイドルでなければ早期Return
		if (!SingletonMonoBehaviour<GardenBrain>.Instance.fsm.IsIdle()) return false;

		// The timer popup is offered only for the two stages that wait on a deadline, and only
		// while that deadline is still ahead.
		if (status != SAPLING && status != LEAVES) return false;

		if (IsExpireEstimatedAt()) return false;

		return true;
	}

	#endregion

	/// <summary>
	/// Compares the deadline with the time from DateTimeManager. A deadline 5 seconds before that
	/// time gives -5 seconds, which is expired; an equal time gives 0, which is not.
	/// </summary>
	public bool IsExpireEstimatedAt()
	{
        // EstimatedAtがデフォルト値の場合期限切れと判定しない
        if (estimatedAt == DateTime.MaxValue )
        {
            return false;
        }

		var serverTime = ApplicationMonoBehaviour<DateTimeManager>.Instance.GetManagedTime();

		var span = estimatedAt - serverTime;
		var seconds = span.TotalSeconds;

		// 完了推定時間から現在時間が遅れている場合そのまま完了状態になる。
		return seconds < 0;
	}

	public void SetWateringDrop()
	{
		// 他人の花壇では実行しない
		if (instanseWateringDrop != null || ColomeUtil.IsOthersScene() ) return;

		// The drop is a child of the bed, and its sortingOrder is copied from the bed so it draws
		// at the same layer.
		instanseWateringDrop = UnityEngine.Object.Instantiate(SingletonMonoBehaviour<KadanManager>.Instance.prefabKadanWateringDrop);
		instanseWateringDrop.transform.SetParent(this.gameObject.transform, false);

        // 水滴のレイヤーを直す
        var spriteRenderer = instanseWateringDrop.GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            spriteRenderer.sortingOrder = this.kadanRenderer.sortingOrder;
        }
	}

	/// <summary>
	/// 状態を変更する場合はこのメソッドを通す
	/// </summary>
	private void SetStatus(string status)
	{
        this.status = status;

        // NaviComponentの初期化
        if (navi == null)
        {
            // The Navi component is fetched or added once and reused by later calls.
            navi = GetOrAddComponent<NaviComponent>(gameObject);
        }

        // BLOOMなら花のタッチフラグを立てる
		if (this.status == BLOOM )
		{
            // 自分の花壇なら花のタッチとNaviを有効にする
			if (ColomeUtil.IsMyScene())
			{
				TouchedFlower();
				seedId = userFlowerBed.seedId;
                var pairItemId = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel<ItemModelPair>(seedId).GetPairItemId();
                // The target id is "flower_" plus the paired item id, e.g. "flower_42" for pair
                // item 42.
                navi.SetTargetId("flower_" + pairItemId);
                ApplicationMonoBehaviour<TutorialStoryManager>.Instance.ReceiveFlowerNotification(pairItemId, null, null);
			}
		}
        else if (this.status == SEED)
        {
            seedId = userFlowerBed.seedId;
            navi.SetTargetId("icon_water_" + seedId);
            SetWateringDrop();
        }
        else
        {
            seedId = 0;
            navi.SetTargetId(string.Empty);
        }
    }
}
