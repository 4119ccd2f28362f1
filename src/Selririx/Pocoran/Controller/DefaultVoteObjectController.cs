/*
 * Exposes a vote object's taps as a stream, filtered by whether the local player is inside the
 * object's area. Initialize looks for an IAreaInput on this object and enables it with the local
 * player's placement node. If the player is not present yet, it waits for the first connected
 * player whose photonView is the local one. Taps from outside the area show the configured hint
 * alert instead.
 */
using System;
using UnityEngine;
using DG.Tweening;
using UniRx;
using UnityEngine.EventSystems;

using Selririx.Framework;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Triggers;

namespace Selririx.Pocoran.Controller
{
	public class DefaultVoteObjectController : CustomMonoBehaviour , IVoteObjectController {
		
		[ SerializeField ]
		private long contestId;

		[ SerializeField ]
		private Collider2D eventCollider;

		[ SerializeField ]
		private string hintMessage;
		
		protected IAreaInput input = null;

		public IObservable<IVoteObjectController> OnTapAsObservable {
			get {
				// Without an IAreaInput, every tap passes this filter.
				return this.EventCollider.OnPointerClickEventAsObservable().Where( _ => ( this.input == null || this.input.InArea.Value ) ).Select( _ => this as IVoteObjectController );
			}
		}
		
		public long ContestId {
			get {
				return this.contestId;
			} 
		}
		
		/// <summary>
		/// Resolves the collider lazily from this object or its children when none is assigned.
		/// </summary>
		public Collider2D EventCollider {
			get {
				if ( this.eventCollider == null ) {
					this.eventCollider = this.GetComponentInChildren<Collider2D>();
				}
				
				return this.eventCollider;
			} 
		}
		
		public void Initialize( ContestModel contestModel ) {

		
			this.input = this.GetComponent( typeof( IAreaInput ) ) as IAreaInput;
			if ( this.input != null ) {


				var player = OutingPlayerManager.Instance.PlayerController;

				if ( player != null ) {
					this.input.Enable( player.manekinPlacementNode.transform );
				} else {
			
					OutingPlayerManager.Instance.OnOutingPlayerConnectedAsObservable.Where( x => x.photonView.isMine ).FirstOrDefault().Subscribe(
						x => {
							this.input.Enable( x.manekinPlacementNode.transform );
						}
					)
					.AddTo( this.gameObject );
				}
			}
			
			if ( !string.IsNullOrEmpty( this.hintMessage ) ) {


				// The opposite filter to OnTapAsObservable. With no IAreaInput, both this alert
				// and the tap stream fire on the same tap.
				this.EventCollider.OnPointerClickEventAsObservable().Where( _ => ( this.input == null || !this.input.InArea.Value ) ).Subscribe( _ => {
					
					AlertManager.Instance.ShowAlert( this.hintMessage, confirm: true );

				} );
			}   
		}
	}
}
