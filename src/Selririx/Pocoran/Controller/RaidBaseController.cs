using System;
using System.Linq;
using UniRx;
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Triggers;
using Flush = Selririx.Pocoran.Manager.LogManager.Flush;
using Log = Selririx.Framework.Selector<
	Selririx.Pocoran.Manager.LogManager.Flush,
	Selririx.Pocoran.Manager.LogManager.CommentOut
>;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// レイドボスのベースコントローラー.
	/// </summary>
	public class RaidBaseController : CustomMonoBehaviour
	{
		#region ------- editable fields -------
		/// <summary>
		/// プレイヤー移動先のトランスフォーム.
		/// </summary>
		public Vector3[] playerMovingPositions;
		/// <summary>
		/// レイド用コライダー.
		/// </summary>
		[SerializeField]
		Collider2D raidCollider;
		/// <summary>
		/// カウント表記テキスト.
		/// </summary>
		[SerializeField]
		string countText;
		/// <summary>
		/// 連打への対応速度(無敵時間).
		/// </summary>
		[SerializeField]
		float invincibleTime = 0.5f;
		/// <summary>
		/// フォトンビュー.
		/// </summary>

		[SerializeField]
		PhotonView _photonView;
		#endregion
		/// <summary>
		/// Resolved from the GameObject when none is assigned in the inspector.
		/// </summary>
		public PhotonView photonView
		{
			get
			{
				if (_photonView == null)
				{
					_photonView = PhotonView.Get(this);
				}
				return _photonView;
			}
		}

		/// <summary>
		/// Created only when OnTryAddCountAsObservable is first read. Until then TryAddCount
		/// results are not published.
		/// </summary>
		Subject<bool> onTryAddCount;

		/// <summary>
		/// レイドボスの識別ID.
		/// </summary>
		/// <value>The identifier.</value>
		public long Id
		{
			get
			{
				return Info.instanceId;
			}
		}

		/// <summary>
		/// 達成に必要なカウント数.
		/// </summary>
		/// <value>The count to achieve.</value>
		public long CountToAchieve
		{
			get
			{
				return Info.countToAchieve;
			}
		}

		LongReactiveProperty currentCount = new LongReactiveProperty();
		/// <summary>
		/// 現在のカウント数.
		/// </summary>
		/// <value>The current count.</value>
		public IReadOnlyReactiveProperty<long> CurrentCount
		{
			get
			{
				return currentCount;
			}
		}

		/// <summary>
		/// Taps pass only while the status is exactly "exists". UpdateState can change it.
		/// </summary>
		ReactiveProperty<string> status = new ReactiveProperty<string>("exists");
		/// <summary>
		/// 状態.
		/// </summary>
		/// <value>The status.</value>
		public IReadOnlyReactiveProperty<string> Status
		{
			get
			{
				return status;
			}
		}

		/// <summary>
		/// ポーリング中のカウント数.
		/// </summary>
		/// <value>The polling count.</value>
		public int PollingCount
		{
			get;
			protected set;
		}

		/// <summary>
		/// レイド用のコライダー.
		/// </summary>
		/// <value>The raid collider.</value>
		public Collider2D RaidCollider
		{
			get
			{
				if (raidCollider == null)
				{
					// Falls back to the first Collider2D on this object or its children.
					raidCollider = gameObject.GetComponentInChildren<Collider2D>();
				}
				return raidCollider;
			}
		}

		/// <summary>
		/// レイドボス情報.
		/// </summary>
		/// <value>The info.</value>
		public RaidBoss Info
		{
			get;
			protected set;
		}

		/// <summary>
		/// 無敵時間.
		/// </summary>
		/// <value>The invincible time.</value>
		public float InvincibleTime
		{
			get
			{
				return invincibleTime;
			}

			set
			{
				// Values of 10 seconds or more are ignored and the previous time is kept.
				if (value < 10f)
				{
					invincibleTime = value;
				}
			}
		}
		/// <summary>
		/// タップ(クリック)時の通知.
		/// </summary>
		/// <value>The on tap as observable.</value>
		public virtual IObservable<RaidBaseController> OnTapAsObservable
		{
			get
			{
				return RaidCollider
					.OnPointerClickEventAsObservable()
						.Select(_ => this)
						.Where(_ => Status.Value == "exists");
			}
		}
		/// <summary>
		/// カウント加算要求時の通知.
		/// </summary>
		/// <value>The on try add count as observable.</value>
		public virtual IObservable<bool> OnTryAddCountAsObservable
		{
			get
			{
				return onTryAddCount ?? (onTryAddCount = new Subject<bool>());
			}
		}

		/// <summary>
		/// オブジェクト生成時の処理.
		/// </summary>
		/// <param name="info">Info.</param>
		public virtual void Initialize(RaidBoss info)
		{
			Info = info;
			// Both IDs come from the raid instance ID narrowed to int.
			photonView.viewID = (int)Id;
			photonView.instantiationId = (int)Id;
		}
		/// <summary>
		/// カウント加算要求.
		/// </summary>
		/// <param name="onCompleted">On completed.</param>
		/// <param name="playerPos">Player position.</param>
		public virtual void TryAddCount(System.Action<bool> onCompleted, Vector3 playerPos)
		{
			// Subscribers are notified first, then counts are added on success. onCompleted fires
			// after InvincibleTime even on failure, e.g. 0.5 s after the effect reports.
			InvokeEffect(success =>
			{
				//入力成功した際の通知
				if (onTryAddCount != null)
				{
					onTryAddCount.OnNext(success);
				}
				if (success)
				{
					//ポーリング用カウント数を増加
					var count = GetCountPerTap();
					//カウント数を増やす
					currentCount.Value += count;
					// PollingCount holds only taps since the last GetAndResetPollingCount.
					// currentCount is also overwritten by UpdateState.
					PollingCount += count;
					AlertManager.Instance.ShowAlert(countText, false);
				}
				//無敵タイム終了時完了通知
				Observable
					.Timer(TimeSpan.FromSeconds(InvincibleTime))
					.Subscribe(_ => onCompleted(success));

			}, playerPos);
		}
		/// <summary>
		/// 個別のエフェクト処理.
		/// </summary>
		/// <param name="result">入力成功かどうか.</param>
		/// <param name="playerPos">Player position.</param>
		protected virtual void InvokeEffect(System.Action<bool> result, Vector3 playerPos)
		{
			// The base effect always succeeds at once. Overrides may report later or report
			// failure.
			result(true);
		}
		/// <summary>
		/// 1回に増えるカウント数.
		/// </summary>
		/// <returns>The count per tap.</returns>
		protected virtual int GetCountPerTap()
		{
			return 1;
		}

		/// <summary>
		/// ポーリングカウント数を取得しつつ、リセットする.
		/// </summary>
		/// <returns>The and reset polling count.</returns>
		public int GetAndResetPollingCount()
		{
			// Read then zeroed. After 3 taps it returns 3, and the next call returns 0 unless more
			// taps arrive.
			var count = PollingCount;
			PollingCount = 0;
			return count;
		}

		/// <summary>
		/// プレイヤーの移動先座標を取得.
		/// </summary>
		/// <returns>The player moving position.</returns>
		/// <param name="playerPos">Player position.</param>
		public virtual Vector3 GetPlayerMovingPosition(Vector3 playerPos)
		{
			if (playerMovingPositions == null || playerMovingPositions.Length == 0)
			{
				// Without configured positions the player moves to this object's own position.
				return transform.position;
			}
			//一旦自分の座標だけを入れとく
			var movePos = transform.TransformPoint(playerMovingPositions[0]);
			//自分と参加プレイヤーの座標との距離を計算
			float distance = Vector3.Distance(playerPos, movePos);
			//移動先座標の個数ループ
			for (var i = 0; i < playerMovingPositions.Length; i++)
			{
				//移動先座標
				var pos = transform.TransformPoint(playerMovingPositions[i]);
				//距離
				var len = Vector3.Distance(playerPos, pos);
				//今の距離より短ければ差し替え
				if (distance > len)
				{
					movePos = pos;
					distance = len;
				}
			}
			return movePos;
		}

		/// <summary>
		/// 情報を更新.
		/// </summary>
		/// <param name="updateInfo">Update info.</param>
		public void UpdateState(RaidPollingResult updateInfo)
		{
			//音アリでセットしたいのでsetValueは使わない
			currentCount.Value = updateInfo.currentCount;
			status.Value = updateInfo.status;
		}
		/// <summary>
		/// オブジェクト削除.
		/// </summary>
		public void Destroy()
		{
			// Destroys the whole GameObject, not just this component.
			Destroy(gameObject);
		}
	}
}
