/*
 * Implements an answer item that is chosen by walking into its area. The local player's position
 * at each move end is fed to an IAreaInput on areaObject, and entering that area emits this item
 * as a selection. Initialize places and optionally turns the item, orders its renderers by height
 * and spawns an appearance effect. Correctness is held in one ReactiveProperty exposed both as
 * IsCorrect and as the switch stream. OnSuccess plays the success effect and fades the item out,
 * while OnFinished sends items that did not succeed through Disappear.
 */
namespace Selririx.Pocoran.Controller
{
	using System;
	using DG.Tweening;
	using Selririx.Framework;
    using Selririx.Pocoran.Controllers;
    using Selririx.Pocoran.Managers.Outing;
	using Selririx.Pocoran.Model;
	using UniRx;
	using UnityEngine;

	/// <summary>
	/// エリア判定があるMiniGameItemController.
	/// </summary>
	public class AreaTaskAnswerItemController : TaskAnswerItemController, ISwitchNotifier
	{
		/// <summary>
		/// 回答_エリア.
		/// </summary>
		[SerializeField]
		private GameObject areaObject;

		/// <summary>
		/// 高さ調節付き表示に使うオブジェクト.
		/// </summary>
		[SerializeField]
		private Renderer[] highRenderers;

        /// <summary>
        /// The appear duration.
        /// </summary>
        [SerializeField]
		private float appearDuration = 1.0f;

		/// <summary>
		/// 出現時エフェクトの参照へのパス
		/// </summary>
		[SerializeField]
		private string appearanceEffectPath = "Particles/Effect/Smoke";

		/// <summary>
		/// 消滅時エフェクトの参照へのパス
		/// </summary>
		[SerializeField]
		private string disappearanceEffectPath = "Particles/Effect/Smoke";

		/// <summary>
		/// 正解時エフェクトの参照へのパス
		/// </summary>
		[SerializeField]
		private string successEffectPath = "Particles/Effect/Effect_Kira";

		/// <summary>
		/// 正解判定.
		/// </summary>
		private ReactiveProperty<bool> isCorrect = new ReactiveProperty<bool>();

		/// <summary>
		/// 選択通知.
		/// </summary>
		private IObservable<TaskAnswerItemController> onSelectAsObservable;

		/// <summary>
		/// 正解が選択されたか.
		/// </summary>
		private bool isSuccess;

		/// <summary>
		/// 正解判定.
		/// </summary>
		IObservable<bool> ISwitchNotifier.OnSwitchAsObservable
		{
			get
			{
				// This is the same property returned by IsCorrect, so SetCorrect notifies both.
				return this.isCorrect;
			}
		}

	
		/// <summary>
		/// 選択通知.
		/// </summary>
		public override IObservable<TaskAnswerItemController> OnSelectAsObservable
		{
			get
			{
				return this.GetSelectAsObservable();
			}
		}

		public override IReadOnlyReactiveProperty<bool> IsCorrect {
			get {
				return this.isCorrect;
			}
		}

		public override Renderer MainRenderer
		{
			get
			{
				// Returns the first entry of highRenderers, or null if the array is empty.
				return (this.highRenderers.Length <= 0) ? null : this.highRenderers[0];
			}
		}

		public override bool IsDestroyed
		{
			get
			{
				// Relies on Unity's overloaded equality, which treats a destroyed object as null.
				return this.gameObject == null;
			}
		}


		/// <summary>
		/// エリア判定コンポーネントの参照.
		/// </summary>
		private IAreaInput areaInput;

		/// <summary>
		/// エリア判定コンポーネント.
		/// </summary>
		public IAreaInput AreaInput
		{
			get
			{
				// Looked up from areaObject on first use and cached in areaInput.
				return this.areaInput ?? (this.areaInput = this.areaObject.GetComponent(typeof(IAreaInput)) as IAreaInput);
			}
		}

		/// <summary>
		/// 正解、不正解を設定する.
		/// </summary>
		public override void SetCorrect(bool isCorrect)
		{
			this.isCorrect.Value = isCorrect;
		}

		/// <summary>
		/// 初期化.
		/// </summary>
		/// <param name="placement">配置情報.</param>
		public override void Initialize(QuestionTaskData.Placement placement)
		{
			this.transform.position = placement.position;
			if (placement.isRotate)
			{
				// A 180 degree turn about Y; each renderer below receives the same local turn.
				this.transform.localRotation = Quaternion.AngleAxis(180, new Vector3(0, 1, 0));
			}

			for (var i = 0; i < this.highRenderers.Length; ++i)
			{
				var r = this.highRenderers[i];
				var t = r.transform;
				// Sorting order falls as height rises: y 1.5 gives -150 and y -2 gives 200, so
				// lower renderers draw over higher ones.
				r.sortingOrder = (int)(-t.position.y * 100);
				if (placement.isRotate)
				{
					t.localRotation = Quaternion.AngleAxis(180, new Vector3(0, 1, 0));
				}
			}

			// 出現時エフェクト生成.
			if (!string.IsNullOrEmpty(this.appearanceEffectPath))
			{
				// The effect is positioned at the item and no reference to it is kept.
				var effect = (GameObject)Instantiate(Resources.Load(this.appearanceEffectPath));
				effect.transform.position = this.transform.position;
			}
		}

		/// <summary>
		/// 選択通知イベント通知用.
		/// </summary>
		public IObservable<TaskAnswerItemController> GetSelectAsObservable()
		{
			// The stream is built and cached only when a player controller exists. Without one, an
			// empty stream is returned and nothing is cached, so a later call tries again.
			if (this.onSelectAsObservable == null)
			{
				var player = SingletonMonoBehaviour<OutingPlayerManager>.Instance.PlayerController;
				if (player != null)
				{
					// エリア判定.
					this.AreaInput.Enable(player.OnMoveEndAsObservable.Select(_ => player.CurrentPosition));
					// Only entries into the area (true) count, and each is mapped to this item.
					this.onSelectAsObservable = this.AreaInput.InArea
						.Where(x => x)
						.Select(_ => (TaskAnswerItemController)this);
				}
				else
				{
					return Observable.Empty<TaskAnswerItemController>();
				}
			}

			return this.onSelectAsObservable;
		}

		/// <summary>
		/// 正解が選択された時.
		/// </summary>
		public override void OnSuccess()
		{
			// Set first so that a later OnFinished leaves this item to the success path.
			this.isSuccess = true;

			// 正解時エフェクト生成.
			if (!string.IsNullOrEmpty(this.successEffectPath))
			{
				var ps = Instantiate(Resources.Load<ParticleSystem>(this.successEffectPath));
				ps.transform.position = this.transform.position;
				// The effect is scaled three times and its emission is fixed at 50 by setting both
				// ends of the rate range to 50.
				ps.transform.localScale = new Vector3(3, 3, 3);
				var emission = ps.emission;
				var minMax = emission.rate;
				minMax.constantMax = 50;
				minMax.constantMin = 50;
				emission.rate = minMax;

				// With a renderer, the material alpha tweens to 0 over appearDuration, and only
				// then are the effect and the item destroyed.
				if (this.renderer != null)
				{
					DOTween.ToAlpha(
						() => this.renderer.material.color,
						c => this.renderer.material.color = c,
						0 , this.appearDuration)
						.OnComplete(() =>
							{
								Destroy(ps.gameObject);
								Destroy(this.gameObject);
							});
				}
			}
			else
			{
				// With no success effect path, the item leaves the same way as a wrong answer.
				this.Disappear();
			}
		}

		/// <summary>
		/// 回答した時.
		/// </summary>
		public override void OnFinished()
		{
			if (!this.isSuccess)
			{
				this.Disappear();
			}
		}

		/// <summary>
		/// 消える.
		/// </summary>
		private void Disappear()
		{
			// 消滅時エフェクト生成.
			if (!string.IsNullOrEmpty(this.disappearanceEffectPath))
			{
				var effect = (GameObject)Instantiate(Resources.Load(this.disappearanceEffectPath));
				effect.transform.position = this.transform.position;
			}

			// Destroyed whether or not a disappearance effect was spawned.
			Destroy(this.gameObject);
		}
	}
}
