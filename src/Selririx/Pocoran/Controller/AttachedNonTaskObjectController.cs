/*
 * Attaches one instance of a prefab to a participating player's mannequin during this object's
 * animation, and detaches it when that player leaves or switches the mannequin off. PlayAnimation
 * sets the player to "Stand", waits one frame, then calls Attach and the base animation. Attach
 * creates the child instance once and reuses it. It records the player's Photon owner ID and
 * watches that player's mannequin switch. Detach disposes that watch, clears tracks on sk, hides
 * the instance and hands it back to this transform.
 */
using System;
using System.Linq;
using UniRx;
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Utils;
using Flush = Selririx.Pocoran.Manager.LogManager.Flush;
using Log = Selririx.Framework.Selector<
	Selririx.Pocoran.Manager.LogManager.Flush,
	Selririx.Pocoran.Manager.LogManager.CommentOut
>;
using Selririx.Pocoran.Model;

namespace Selririx.Pocoran.Controller
{
	public class AttachedNonTaskObjectController : SimpleNonTaskObjectController
	{
		#region -------editable field-------
		[SerializeField]
		private ManekinAttachmentObjectController attachmentObjectPrefab;
		[SerializeField]
		private bool isAnimationObject;
		#endregion
		/// <summary>
		/// Only a departure whose Photon ID matches this value triggers Detach in Initialize; it
		/// stays 0 until the first Attach.
		/// </summary>
		private int attchedPhotonPlayerId;
		[SerializeField]
		private int attachmentObjectSortingOrderOffset = 1;
		[SerializeField]
		private bool isHideDuringAnimation;
		#region implemented abstract member.
		public override bool IsAnimationObject
		{
			get
			{
				return isAnimationObject;
			}
		}
		#endregion
		/// <summary>
		/// Starts as Disposable.Empty, so Detach can dispose it before any Attach.
		/// </summary>
		private IDisposable switchManekinDisposable = Disposable.Empty;
		private ManekinAttachmentObjectController attachmentObjectInstance;
		public bool IsHideDuringAnimation
		{
			get
			{
				return isHideDuringAnimation;
			}
		}
		public bool ShowAttacheObject
		{
			get
			{
				return attachmentObjectInstance != null && attachmentObjectInstance.renderer.enabled;
			}
			set
			{
				if (attachmentObjectInstance != null)
				{
					attachmentObjectInstance.renderer.enabled = value;
				}
			}
		}
		public override void Initialize()
		{
			base.Initialize();
			OnDecreaseParticipationAsObservable()
				.Where(info => info.photonPlayer.ID == attchedPhotonPlayerId)
				.Subscribe(_ => Detach());
			// FirstOrDefault handles only the first disconnect, and only if an instance was
			// created.
			Selririx.Pocoran.Manager.PhotonManager.Instance.OnDisconnectedFromPhotonObservable
				.FirstOrDefault()
				.Where(_ => attachmentObjectInstance != null)
				.Subscribe(_ =>
				{
					attachmentObjectInstance.Destroy();
				});


			if (IsHideDuringAnimation)
			{

				OnIncreaseParticipationAsObservable()
					.Subscribe(_ =>
					{
						gameObject.SetActive(false);
					});

				// The object reappears only when the participation list is empty at this
				// notification, so it stays hidden while others remain.
				OnDecreaseParticipationAsObservable()
					.Where(_ => participationInfoList.Count == 0)
					.Subscribe(_ =>
					{
						gameObject.SetActive(true);
					});
			}
		}
		protected override void PlayAnimation(OutingPlayerController playerController, ParticipationInfo participationInfo, bool inplay)
		{
			playerController.SetAnimation("Stand", false);

			// Attach and the base animation run one frame after "Stand" is set, not in the same
			// frame.
			CoroutineCommon.WaitForOneFrame(() =>
			{
				Attach(playerController);
				base.PlayAnimation(playerController, participationInfo, inplay);
			});
		}
		private void Attach(OutingPlayerController playerController)
		{
			// The sorting order is taken only when the instance is first created, so later players
			// reuse the first player's order.
			if (attachmentObjectInstance == null)
			{
				attachmentObjectInstance = Instantiate(attachmentObjectPrefab);
				attachmentObjectInstance.transform.SetParent(transform);
				attachmentObjectInstance.transform.localPosition = Vector3.zero;
				sk = attachmentObjectInstance.GetComponent<SkeletonAnimation>();
				attachmentObjectInstance.renderer.sortingOrder = playerController.GetSortingOrder() + attachmentObjectSortingOrderOffset;
			}
			ShowAttacheObject = true;
			attachmentObjectInstance.Attach(playerController.manekinController);
			attchedPhotonPlayerId = playerController.photonView.ownerId;
			switchManekinDisposable = playerController.OnSwitchManekinAsObservable
				.Where(show => !show && attachmentObjectInstance != null)
				.Subscribe(_ => Detach());
		}
		private void Detach()
		{
			switchManekinDisposable.Dispose();
			if (sk != null)
			{
				// 全トラックをクリア
				sk.state.ClearTracks();
			}
			ShowAttacheObject = false;
			attachmentObjectInstance.Detach(transform);

		}
	}
}
