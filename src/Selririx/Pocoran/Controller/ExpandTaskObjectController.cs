/*
 * A task object driven by a Spine SkeletonAnimation that neither needs a start step nor requires
 * the player to move. An optional exchangeRenderer stands in for the object while it is removed.
 * Initialize plays the looping default animation and hides the exchange renderer before calling
 * the base. Recast start calls Remove and recast end calls Rebirth. Success plays the success
 * animation once, then the particle effect, then the callback. Loss destroys the object. Remove
 * and Rebirth also keep FieldMapController's obstacle registry in step, keyed by the obstacle
 * GameObject's instance id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Controller
{
	public class ExpandTaskObjectController : TaskObjectBaseController
	{
		public override bool RequiredStart {
			get {
				return false;
			}
		}

		[ SerializeField ]
		private SkeletonAnimation skeletonAnimation;

		public SkeletonAnimation SkeletonAnimation {
			get {
				if ( this.skeletonAnimation == null ) {
					this.skeletonAnimation = this.GetComponent<SkeletonAnimation>();
				}

				return this.skeletonAnimation;
			}
		}

		public override bool IsMoveNecessary {
			get {
				return false;
			}
		}

		[ SerializeField ]
		Collider2D collider;

		public override Collider2D Collider {
			get {
				if ( this.collider == null ) {
					this.collider = this.GetComponent<Collider2D>();
				}

				return this.collider;       
			}
		}

		public Renderer exchangeRenderer;

		public bool IsExchangeTaskObject {
			get {
				return exchangeRenderer != null;
			}
		}

		public GameObject effectParticlePrefab;

		public SoundManager effectSound;

		public string defaultAnimation = "default";
		
		public string successAnimation = "remove";

		/// <summary>
		/// The index is ignored. The exchange renderer gets the same order, so it draws in the same
		/// layer as the object.
		/// </summary>
		public override void SetSortingOrder( int order , int index = 0 ) {
			this.renderer.sortingOrder = order;

			if ( IsExchangeTaskObject ) {
				this.exchangeRenderer.sortingOrder = order;
			}
		}

		public override void Initialize( Transform parent , FieldObject fieldObject , MappedFieldObject mappedFieldObject ) {
			if ( !string.IsNullOrEmpty( this.defaultAnimation ) ) {
				this.SkeletonAnimation.state.SetAnimation( 0 , this.defaultAnimation , true );
			}

			if ( IsExchangeTaskObject ) {
				this.exchangeRenderer.enabled = false;
			}

			base.Initialize( parent , fieldObject , mappedFieldObject );
		}

		public override void SetColor( Color color , int index = 0 ) {
			this.skeletonAnimation.skeleton.SetColor( color );
		}

		/// <summary>
		/// onComplete runs only after the success animation finishes and the effect has been
		/// spawned.
		/// </summary>
		public override void OnTaskSuccess( Action onComplete ) {
			this.skeletonAnimation.SetAnimation( this.successAnimation , false , () => {
				this.InvokeEffect();
				onComplete();
			} );
		}

		public override void OnRecastStart() {
			this.Remove();
		}

		public override void OnRecastEnd() {
			this.Rebirth();
		}

		/// <summary>
		/// Remove first shows the exchange renderer; detaching it from its parent then keeps it in
		/// the scene when this object is destroyed at the end of the frame.
		/// </summary>
		public override void OnTaskLoss() {
			
			if ( IsExchangeTaskObject ) {
				this.Remove();
				this.exchangeRenderer.transform.parent = null;
			}

			UnityEngine.Object.Destroy( this.gameObject );

		}

		/// <summary>
		/// Hides the object and disables its collider so it can no longer be tapped. A MeshRenderer
		/// exchange that has a SkeletonAnimation loops its first animation.
		/// </summary>
		public virtual void Remove() {
			this.renderer.enabled = false;
			this.Collider.enabled = false;

			if (NavMeshObstacle != null) {
				FieldMapController.Instance.RemoveObstacle(NavMeshObstacle.gameObject.GetInstanceID());
			}

			if ( IsExchangeTaskObject ) {
				this.exchangeRenderer.enabled = true;
				if ( this.exchangeRenderer is MeshRenderer ) {
					var animation = exchangeRenderer.GetComponent<SkeletonAnimation>();
					if ( animation != null ) {
						var animations = animation.Skeleton.Data.Animations;
						if ( animations.Count > 0 && animations[ 0 ] != null ) {
							animation.state.SetAnimation( 0 , animations[ 0 ].Name , true );
						}
					}
				}
			}
		}

		/// <summary>
		/// For a MeshRenderer exchange, the object is restored only in the completion callback of
		/// the exchange's second animation, which hides the exchange renderer. With no
		/// SkeletonAnimation or fewer than two animations, neither renderer changes here. Other
		/// exchange renderers are hidden and the object is restored at once.
		/// </summary>
		public virtual void Rebirth() {
			if (NavMeshObstacle != null) {
				FieldMapController.Instance.UpdateObstacle(NavMeshObstacle.gameObject.GetInstanceID(), NavMeshObstacle);
			}

			if ( IsExchangeTaskObject ) {
				if ( this.exchangeRenderer is MeshRenderer ) {
					var animation = exchangeRenderer.GetComponent<SkeletonAnimation>();
					if ( animation != null ) {
						var animations = animation.Skeleton.Data.Animations;
						if ( animations.Count > 1 && animations[ 1 ] != null ) {
							animation.SetAnimation( animations[ 1 ].Name , false , () => {
								exchangeRenderer.enabled = false;
								this.SetDefault();
							} );
						}
					}
				}else{
					exchangeRenderer.enabled = false;
					this.SetDefault();
				}
			}else{
				this.SetDefault();
			}
		}

		public virtual void SetDefault() {
			this.renderer.enabled = true;
			this.Collider.enabled = true;

			if ( string.IsNullOrEmpty( this.defaultAnimation ) ) {
				return;
			}

			this.SkeletonAnimation.state.SetAnimation( 0 , this.defaultAnimation , true );
		}

		public virtual void InvokeEffect()
		{
			if (effectParticlePrefab != null) {
				
				var particle = GameObject.Instantiate(effectParticlePrefab) as GameObject;
				particle.transform.localScale = Vector3.one;
				// Treats the prefab's own position as an offset in this object's local space.
				particle.transform.position = transform.TransformPoint(particle.transform.position);
				
				var particleSystems = particle.GetComponentsInChildren<ParticleSystem>();
				foreach( var p in particleSystems )
				{
					// Each particle system's component is destroyed once its duration plus start
					// delay has passed.
					Observable.Timer( TimeSpan.FromSeconds( p.duration + p.startDelay ) ).Subscribe(
						_ => {
						Destroy( p ); 
					} );
					p.Play();
				}

				if (effectSound != null) {
					effectSound.Play();
				}
			}          
		}


	}

}
