using UnityEngine;
using DG.Tweening;
using Spine;
using Spine.Unity;
using UniRx;
using UniRx.Triggers;
using Selririx.Pocoran.Controller;
using Selririx.Pocoran.Controllers.Quest;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Triggers;
using System;
using System.Linq;

namespace Selririx.Pocoran.Controllers.Quest
{
	/// <summary>
	/// アウティング　アクションオブジェクト　トランポリン
	/// </summary>
	public class OutingTrampolineController : SceneTaskObjectBaseController
	{
		/// <summary>
		/// レンダラ
		/// </summary>
		[SerializeField]
		private Renderer renderer;

		/// <summary>
		/// コライダー
		/// </summary>
		[SerializeField]
		private Collider2D collider;

		/// <summary>
		/// スケルトンアニメーション
		/// </summary>
		[SerializeField]
		private SkeletonAnimation skeleton;

		/// <summary>
		/// ジャンプ中フラグ
		/// </summary>
		private bool isJumping;

		/// <summary>
		/// トリガー
		/// </summary>
		private string trigger;

		/// <summary>
		/// ジャンプ開始時刻
		/// </summary>
		private float jumpTime;

		/// <summary>
		/// ジャンプアニメーション名
		/// </summary>
		private string jumpAnime;

		/// <summary>
		/// 終了処理
		/// </summary>
		private IDisposable finisher;

		/// <summary>
		/// デフォルトアニメーション名
		/// </summary>
		private static readonly string AnimeDefault = "default";

		/// <summary>
		/// スタートアニメーション名
		/// </summary>
		private static readonly string AnimeStart = "Athletic_Trampoline1";

		/// <summary>
		/// バウンドアニメーション名
		/// </summary>
		private static readonly string AnimeBound = "Athletic_Trampoline2";

		/// <summary>
		/// ジャンプアニメーション名（ノーマル）
		/// </summary>
		private static readonly string AnimeJumpN = "Athletic_Trampoline_Jump_Normal";

		/// <summary>
		/// ジャンプアニメーション名（レア）
		/// </summary>
		private static readonly string AnimeJumpR = "Athletic_Trampoline_Jump_Rare";

		/// <summary>
		/// ジャンプアニメーション名（スーパーレア）
		/// </summary>
		private static readonly string AnimeJumpSR = "Athletic_Trampoline_Jump_SuperRare";

		/// <summary>
		/// ジャンプアニメーション名（スペシャル）
		/// </summary>
		private static readonly string AnimeJumpSSR = "Athletic_Trampoline_Jump_Special";

		/// <summary>
		/// ノーマルトリガー
		/// </summary>
		private static readonly string TriggerN = "normal";

		/// <summary>
		/// レアトリガー
		/// </summary>
		private static readonly string TriggerR = "rare";

		/// <summary>
		/// スーパーレアトリガー
		/// </summary>
		private static readonly string TriggerSR = "srare";

		/// <summary>
		/// スペシャルトリガー
		/// </summary>
		private static readonly string TriggerSSR = "special";

		/// <summary>
		/// エンドトリガー
		/// </summary>
		private static readonly string TriggerEnd = "end";

		/// <summary>
		/// トリガー一覧
		/// </summary>
		private static readonly string[] Triggers = new string[]
		{
			TriggerN, TriggerR, TriggerSR, TriggerSSR, TriggerEnd
		};

		/// <summary>
		/// ジャンプ結果テーブル
		/// </summary>
		private static readonly string[,] JumpResults = new string[,]
		{
			{ AnimeJumpN, "fieldobject{0}_status01" },
			{ AnimeJumpR, "fieldobject{0}_status02" },
			{ AnimeJumpSR, "fieldobject{0}_status03" },
			{ AnimeJumpSSR, "fieldobject{0}_status04" },
			{ AnimeJumpN, "fieldobject{0}_status01" },
		};

		/// <summary>
		/// 開始文言
		/// </summary>
		private static readonly string StartMessage = "☆ヒアウィーゴー★";

		/// <summary>
		/// ジャンプタイムアウト
		/// </summary>
		private static readonly float JumpTimeout = 10f;

		/// <summary>
		/// 終了待ち時間
		/// </summary>
		private static readonly TimeSpan FinishSpan = TimeSpan.FromSeconds(3);

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public OutingTrampolineController()
		{
		}

		/// <summary>
		/// 開始条件フラグ
		/// </summary>
		public override bool RequiredStart
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// 中止条件フラグ
		/// </summary>
		public override bool Cancellation
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// 更新
		/// </summary>
		private void Update()
		{
			// Resets to the default animation once no participants remain, so a bounce loop does
			// not keep playing on an empty trampoline.
			string ani = skeleton.AnimationName;
			if (participationInfoList.Count == 0 &&
				!string.IsNullOrEmpty(ani) && ani != AnimeDefault)
			{
				// 参加者がいなくなったらデフォルトアニメーションにする。
				skeleton.SetAnimation(AnimeDefault, false);
			}
		}

		/// <summary>
		/// 自分のプレイヤー取得
		/// </summary>
		/// <returns>自分のプレイヤー</returns>
		private OutingPlayerController GetMyPlayer()
		{
			// 自分のプレイヤーを探す
			foreach (var inf in this.participationInfoList)
			{
				OutingPlayerController ply = inf.GetPlayerController();
				// Only the participant owned by this client counts; the other players are remote
				// copies.
				if (ply != null && ply.photonView.isMine)
				{
					return ply;	// 見つかった
				}
			}

			// 見つからなかった
			return null;
		}

		/// <summary>
		/// ソート順の変更
		/// （キャラクターとのレイヤーの前後関係を変更したい時に使用する。）
		/// </summary>
		/// <param name="order">基準値（通常は固定値、キャラクター衝突では上下位置(p.y)を渡す）</param>
		/// <param name="idx">連結インデックス（同一根拠のオブジェクトがある時は、連番を渡して調整する）</param>
		public override void SetSortingOrder(int order, int idx = 0)
		{
			// レンダラの優先順位を変更する
			renderer.sortingOrder = order;
		}

		/// <summary>
		/// クリック時
		/// </summary>
		protected override void SetPointerDownEvent()
		{
			// ポインターダウン
			GetOrAddComponent<ObservablePointerDownTrigger>(collider.gameObject)
				.OnPointerDownAsObservable()
				.Subscribe((e) =>
			{
				// スケルトンモジュールの色を灰色に設定する。
				skeleton.skeleton.SetColor(ActionObjectBaseController.DonwColor);
			});
		}

		/// <summary>
		/// クリック解除時
		/// </summary>
		protected override void SetPointerUpEvent()
		{
			// ポインターアップ
			GetOrAddComponent<ObservablePointerUpTrigger>(collider.gameObject)
				.OnPointerUpAsObservable()
				.Subscribe((e) =>
			{
				// スケルトンモジュールの色を白色に設定する。
				skeleton.skeleton.SetColor(ActionObjectBaseController.DefaultColor);
			});
		}

		/// <summary>
		/// アニメーション再生
		/// </summary>
		/// <param name="player">動きを開始したプレイヤーのコントローラ</param>
		/// <param name="info">参加情報</param>
		/// <param name="inplay">動き中フラグ</param>
		protected override void PlayAnimation(
			OutingPlayerController player, ParticipationInfo info, bool inplay)
		{
			// アニメーションを変更する
			if (!inplay)
			{
				// アクションオブジェクトのアニメーションを開始アニメーションに変える
				if (player.photonView.isMine)
				{
					// 開始時にメッセージを表示する（自分のみ）
					AlertManager.Instance.ShowAlert(StartMessage, false);
				}
				// The bounce loop starts only from the player's start-animation completion
				// callback, not from this one.
				skeleton.SetAnimationEx(AnimeStart, false, (Action)null);

				// 動かしたプレイヤーのアニメーションを開始アニメーションに変える
				player.SkeletonAnimation.SetAnimationEx(AnimeStart, false, () =>
				{
					// アクションオブジェクトのアニメーションをリバウンドに変える
					skeleton.SetAnimation(AnimeBound, true);

					// プレイヤーのアニメーションをリバウンドに変える
					player.SkeletonAnimation.SetAnimation(AnimeBound, true);

					// Jump state, the Spine event listener and the click subscription are set up
					// only on the owner's client; other clients just show the bounce.
					if (player.photonView.isMine)
					{
						// ジャンプ中フラグをＯＮにする
						isJumping = true;

						// トリガーの初期化
						trigger = null;

						// 開始時刻取得
						jumpTime = Time.time;

						// ジャンプアニメーション名の初期化
						jumpAnime = null;

						// トリガー取得処理設定
						player.SkeletonAnimation.state.Event += OnUpdateTrigger;

						// タッチ時にジャンプする
						this
							.OnInputMouseClickAsObservable() // クリック検知
							.FirstOrDefault() // 一回のみ
							.Subscribe((p) =>
						{
							// ジャンプ
							OnClickScreen();
						});
					}
				});
			}
			else
			{
				// アクションオブジェクトのアニメーションをリバウンドに変える
				skeleton.SetAnimation(AnimeBound, true);

				// プレイヤーのアニメーションをリバウンドに変える
				player.SkeletonAnimation.SetAnimation(AnimeBound, true);
			}
		}

		/// <summary>
		/// トリガーを取得する
		/// </summary>
		/// <param name="state">状態</param>
		/// <param name="track">トラック</param>
		/// <param name="e">イベントデータ</param>
		private void OnUpdateTrigger(Spine.AnimationState state, int track, Spine.Event e)
		{
			// トリガーを更新
			if (Triggers.Any((t) => { return t == e.String; }))
			{
				// Keeps the last recognised trigger and ignores other Spine events. With no click
				// for JumpTimeout (10s) after the bounce starts, a normal jump is chosen, and Jump
				// runs on the next "end" event.
				trigger = e.String;
			}

			// ジャンプアニメーションＮＧチェック
			if (jumpAnime == null)
			{
				// タイムアウト
				if (Time.time - jumpTime >= JumpTimeout)
				{
					// 自動ジャンプ開放
					jumpAnime = AnimeJumpN;
				}
			}

			// ジャンプ開始する。
			if (jumpAnime != null && trigger == TriggerEnd)
			{
				// ジャンプ開始
				Jump();
			}
		}

		/// <summary>
		/// クリック時にジャンプする
		/// </summary>
		private void OnClickScreen()
		{
			// ジャンプアニメーションを覚える
			int idx = Mathf.Max(Array.IndexOf(Triggers, trigger), 0);
			// Null or unknown triggers give -1, clamped to 0 (normal). "end" is index 4, which is
			// also normal; "srare" (2) gives SuperRare. Only Special jumps at once; the others
			// wait for the next "end" event.
			jumpAnime = JumpResults[idx, 0];

			// ジャンプ開始
			if (jumpAnime == AnimeJumpSSR)
			{
				// ジャンプ開始
				Jump();
			}
		}

		/// <summary>
		/// ジャンプする
		/// </summary>
		private void Jump()
		{
			// This guard makes Jump run once per bounce, even if a Special click and an "end"
			// event both reach it.
			if (isJumping)
			{
				// ジャンプしていない状態にする。
				isJumping = false;

				// ジャンプアニメーションの指定がない場合
				if (jumpAnime == null)
				{
					// ノーマルアニメを設定
					jumpAnime = AnimeJumpN;
				}

				// 自分を探す
				OutingPlayerController mine = GetMyPlayer();
				// Stops trigger tracking so later Spine events cannot fire another jump.
				if (mine != null)
				{
					// トリガー取得処理削除
					mine.SkeletonAnimation.state.Event -= OnUpdateTrigger;
				}

				// ３秒以上は別のジャンプ終了を見る
				finisher = Observable
					.Interval(FinishSpan)
					.Subscribe((i) =>
				{
					// 終了通知（一定時間たっても通知を受け取れなかった場合は、こちらから終了させる。）
					OnFinishTrampoline(false, jumpAnime);
				});

				// ジャンプ開始通知送る
				photonView.RPC("OnJumpTrampoline", PhotonTargets.AllViaServer, jumpAnime);
			}
		}

		/// <summary>
		/// 本番：トラペンのジャンプ開始通知を受け取る
		/// </summary>
		/// <param name="anime">ジャンプアニメーション</param>
		[PunRPC]
		private void OnJumpTrampoline(string anime)
		{
			// 終了通知
			OnFinishTrampoline(true, anime);
		}

		/// <summary>
		/// 終了通知する(本番パターン：通常起こる、失敗終了パターン：終了通知受け取りに失敗した場合、稀に起こる想定)
		/// </summary>
		/// <param name="success">可否</param>
		/// <param name="anime">ジャンプアニメーション</param>
		private void OnFinishTrampoline(bool success, string anime)
		{
			// トラペンジャンプアニメ再生
			skeleton.SetAnimation(anime, false);

			// finisher is set only on the client that called Jump, and only before its RPC
			// arrives. Whichever comes first, the RPC (AllViaServer includes the sender) or the
			// 3-second interval, disposes it, so points are reported once. Other clients only play
			// the animation.
			if (finisher != null)
			{
				// 終了処理解放
				if (finisher != null) finisher.Dispose();
				finisher = null;

				// ポイントキー取得
				string pointKey = JumpResults[0, 1];
				// Unmatched animations fall back to row 0. AnimeJumpR with Id 7 gives
				// "fieldobject7_status02".
				for (int i = 0; i < JumpResults.GetLength(0); i++)
				{
					if (JumpResults[i, 0] == anime)
					{
						pointKey = JumpResults[i, 1];
						break;
					}
				}

				// オブジェクトIDを埋め込む
				pointKey = string.Format(pointKey, this.Id);

				// 自分のプレイヤーがいる場合
				OutingPlayerController mine = GetMyPlayer();
				// Without a local player, the animation is skipped, but the failure path below
				// still reports.
				if (mine != null)
				{
					// ジャンプアニメーション再生
					mine.SetAnimationKeyExSync(anime, false, () =>
					{
						// 終了通知（同期）
						if (success)
						{
							// The normal path reports only after the player's jump animation
							// completes.
							FinishNotify(true, pointKey);
						}
					});
				}

				// 終了通知（非同期）
				if (!success)
				{
					// The timeout path reports at once without waiting for the animation.
					FinishNotify(true, pointKey);
				}
			}
		}
	}
}
