/*
 * Removes a map obstacle once every configured player condition holds, checking on a fixed
 * interval. Initialzie, called from Start when isAutoInit is set or called by other code, waits
 * for FieldMapController to finish initializing before polling starts. Remove stops the polling,
 * plays the attached effects, drops the obstacle from the field map's static obstacles by instance
 * id, and announces itself through OnRemoveAsObservable.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UniRx;
using Selririx.Framework;
using System.Collections;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Utils;
using Selririx.Pocoran.Controer;

namespace Selririx.Pocoran.Controller
{
	[Serializable]
	public abstract class RemoveObstacleEffectBase : CustomMonoBehaviour
	{
		public virtual RemoveObstacleEffectType RemoveEffectType
		{
			get 
			{
				return RemoveObstacleEffectType.Default;
			}
		}

		/// <summary>
		/// Default is the only member, so every effect ends up in PlayDefaultEffect.
		/// </summary>
		public enum RemoveObstacleEffectType
		{
			Default,
		}

		public abstract void PlayDefaultEffect();
	}

	public class RemovableObstacle : CustomMonoBehaviour
	{
		#region SerializeField

		/// <summary>
		/// 障害物を撤去するための条件.
		/// </summary>
		[SerializeField]
		private List<PlayerBasedRemoveCondition> conditions;

		/// <summary>
		/// 障害物を取り除いた際のNavMeshObstacle.
		/// </summary>
		[SerializeField]
		private NavMeshObstacle navMeshObstacle;

		/// <summary>
		/// 取り除く際の追加のEffect.
		/// </summary>
		[SerializeField]
		private List<RemoveObstacleEffectBase> removeEffects;

		/// <summary>
		/// SpanでCheckするタイミング.
		/// </summary>
		[SerializeField]
		private float checkIntervalSecond = 1.0f;

		[SerializeField]
		private bool isAutoInit = false;

		#endregion

		readonly Subject<RemovableObstacle> onRemove = new Subject<RemovableObstacle> ();
		public IObservable<RemovableObstacle> OnRemoveAsObservable
		{
			get{ return onRemove; }
		}
		/// <summary>
		/// Holds the obstacle passed to Initialzie. This field, not the serialized one, is what
		/// Remove hands to the field map.
		/// </summary>
		private NavMeshObstacle _navMeshObstacle;
		private IDisposable _disposable;

		void Start()
		{			
			if(isAutoInit)
			{
				Initialzie (navMeshObstacle);
			}
		}

		public void Initialzie(NavMeshObstacle navMeshObstacle)
		{
			_navMeshObstacle = navMeshObstacle;
			StartCoroutine (InnerInit());
		}

		private IEnumerator InnerInit()
		{
			yield return new WaitUntil(() => { return SingletonMonoBehaviour<FieldMapController>.Instance.IsInit; });

			// Ticks are skipped while there is no player controller, so conditions never receive a
			// null player from here.
			_disposable = Observable.Interval(TimeSpan.FromSeconds(checkIntervalSecond))
				.Where(_ => SingletonMonoBehaviour<Selririx.Pocoran.Managers.Outing.OutingPlayerManager>.Instance.PlayerController != null)
				.Where(_ => IsSatisfyConditions())
				.Subscribe(_ => 
				{
					Remove();	
				}).AddTo(gameObject);
		}

		public void Remove()
		{
			// Disposing the interval first means a later tick cannot remove the obstacle a second
			// time.
			_disposable.Dispose ();
			PlayAllEffect ();
			// Navmeshから排除
			SingletonMonoBehaviour<FieldMapController>.Instance.
				RemoveStaticObstacle (_navMeshObstacle.gameObject.GetInstanceID ());
			onRemove.OnNext (this);
		}

		private bool IsSatisfyConditions()
		{
			// Conditions are combined with AND. With none configured, the obstacle is removed on
			// the first tick, and the first failing condition skips the rest.
			if(conditions.IsNullOrEmpty()){ return true; }
			for (int i = 0; i < conditions.Count; i++) 
			{
				bool ret = conditions [i].IsSatisfy (
					SingletonMonoBehaviour<Selririx.Pocoran.Managers.Outing.OutingPlayerManager>.Instance.PlayerController, 
					this);
				if(!ret)
				{
					return false;
				}
			}
			return true;
		}

		private void PlayAllEffect()
		{
			if(removeEffects.IsNullOrEmpty()){ return; }

			for (int i = 0; i < removeEffects.Count; i++) 
			{
				var effect = removeEffects [i];
				if(effect == null){ continue; }

				var type = effect.RemoveEffectType;

				switch (type) 
				{
				case RemoveObstacleEffectBase.RemoveObstacleEffectType.Default:
					effect.PlayDefaultEffect();
					break;
				default:
					effect.PlayDefaultEffect();
					break;
				}
			}
		}
	}
}
