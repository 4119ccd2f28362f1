/*
 * Turns trigger requests from a sibling ISystemEffectActivatorInput into activation requests to
 * SystemEffectActivationManager for the configured kind, and relays each response to subscribers.
 * Start subscribes first, then registers a confirm observer for the kind. The input, the state and
 * the response subject are each created lazily on first access.
 */
using System;
using System.Linq;
using UniRx;
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Trigger;
using Flush = Selririx.Pocoran.Manager.LogManager.Flush;
using Log = Selririx.Framework.Selector<
	Selririx.Pocoran.Manager.LogManager.Flush,
	Selririx.Pocoran.Manager.LogManager.CommentOut
>;



namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// システム演出の状態を管理するクラス.
	/// </summary>
	public class SystemEffectActivator : CustomMonoBehaviour
	{

		#region ------- editable fields -------
		/// <summary>
		/// システム演出時の種別.
		/// UIとInFieldボーナスに対応.
		/// </summary>
		[SerializeField]
		protected string kind;
		#endregion

		private IReadOnlyReactiveProperty<SystemEffectActivation> currentState;
		/// <summary>
		/// システム演出開始の問い合わせ.
		/// </summary>
		/// <value>The on request trigger as observable.</value>
		public virtual IObservable<Unit> OnRequestTriggerAsObservable
		{
			get
			{
				// GetComponent runs once and the result is cached, so the input component must be
				// on this GameObject when the property is first read.
				return (input ?? (input = GetComponent<ISystemEffectActivatorInput>())).OnRequestTriggerAsObservable;
			}
		}
		/// <summary>
		/// 現在の状態.
		/// </summary>
		public IReadOnlyReactiveProperty<SystemEffectActivation> CurrentState
		{
			get
			{
				// The manager's state for kind is fetched once and cached, so kind must be set
				// before the first read.
				return currentState ?? (currentState = SystemEffectActivationManager.GetState(kind));
			}
		}
		/// <summary>
		/// 入力器.
		/// </summary>
		ISystemEffectActivatorInput input;
		/// <summary>
		/// 通知先.
		/// </summary>
		private Subject<SystemEffectActivation> onActivationResponse;

		public IObservable<SystemEffectActivation> OnActivationResponse
		{
			get
			{
				return onActivationResponse ?? (onActivationResponse = new Subject<SystemEffectActivation>());
			}
		}

		
		protected virtual void Start()
		{
			// Triggers are dropped while the current state has result true; each trigger that
			// passes starts its own request.
			OnRequestTriggerAsObservable
				.Where(_ => CurrentState.Value == null || !CurrentState.Value.result)
				.SelectMany(_ => SystemEffectActivationManager.RequestActivation(kind))
				.Subscribe(
				x =>
				{
					// Responses are dropped when no one has read OnActivationResponse, because the
					// subject does not exist yet.
					if (onActivationResponse != null)
					{
						onActivationResponse.OnNext(x);
					}
				},
				ex =>
				{
					// An error ends this subscription, so later triggers are no longer forwarded.
					if (onActivationResponse != null)
					{
						onActivationResponse.OnError(ex);
					}
				});
			SystemEffectActivationManager.RegisterConfirmObserver(kind, true);
		}
	}
}
