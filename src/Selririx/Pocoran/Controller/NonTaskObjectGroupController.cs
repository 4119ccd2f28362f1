/*
 * Groups the non-task objects below this object, keyed by sibling index, and keeps participation
 * on them in sync over Photon. OnTapObjectAsObservable records the tapped object, and the
 * movement, participation and cancellation methods act on that object. Participation changes on
 * scene objects are broadcast by RPC to all clients, while other objects change only locally. The
 * master client sends existing participation to players who connect later.
 */
using Selririx.Framework;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controllers.Outing;
using Selririx.Pocoran.Controllers.Quest;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Models;
using System.Collections.Generic;
using Selririx;
using System;
using UniLinq;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran.Controller
{
	[RequireComponent(typeof(PhotonView))]
	public class NonTaskObjectGroupController : CustomMonoBehaviour
	{
		#region Genaral method.
		/// <summary>
		/// Falls back to PhotonView.Get when no view was assigned in the inspector.
		/// </summary>
		public PhotonView photonView
		{
			get
			{
				if(_photonView == null)
				{
					_photonView = PhotonView.Get(this);
				}
				return _photonView;
			}
		}
		/// <summary>
		/// Evaluated against the tapped object at call time, so it depends on a tap having been
		/// recorded first.
		/// </summary>
		public IObservable<NonTaskObjectBaseController> OnFinishAsObservable => tapedObject.OnFinishAsObservable;
		public NonTaskObjectBaseController CurrentObject => tapedObject;
		#endregion

		#region Main page logic.
		public void Initialize()
		{
			var childObjectControllers = GetComponentsInChildren<NonTaskObjectBaseController>();
			if (FieldWorker.Working && FieldWorker.NonTaskObjects.Length > 0)
			{
				var otherControllers = new NonTaskObjectBaseController[FieldWorker.NonTaskObjects.Length];
				for (int i = 0; i < otherControllers.Length; i++)
				{
					otherControllers[i] = GameObject.Instantiate(FieldWorker.NonTaskObjects[i]);
				}

				// Instances from FieldWorker are appended after the child objects and mapped the
				// same way.
				childObjectControllers = childObjectControllers.Concat(otherControllers).ToArray();
			}

			nonTaskObjectMap.Clear();
			foreach (var controller in childObjectControllers)
			{
				controller.Initialize();
				// Objects that share a sibling index overwrite each other in the map, and the last
				// one processed is kept.
				controller.Id = controller.transform.GetSiblingIndex();

				nonTaskObjectMap[controller.Id] = controller;
			}

			Labyrinth.Instance.Init();
			// Only the master client answers a connection, by pushing current participation to the
			// newcomer.
			OutingPlayerManager.Instance.OnOutingPlayerConnectedAsObservable.Where(_ => PhotonNetwork.isMasterClient).Subscribe(connectedPlayer =>
			{
				InitAllSync(connectedPlayer.GetOwner());
			});
		}

		public IObservable<NonTaskObjectBaseController> OnTapObjectAsObservable(Func<NonTaskObjectBaseController, bool> predicate)
		{
			// Merges taps from every mapped object, keeping those that pass the predicate and are
			// not locked. The tapped object is stored only while something subscribes to this
			// stream.
			return nonTaskObjectMap.Select(x => x.Value.OnTapAsObservalbe.Select(_ => x.Value)).Merge().Where(x => predicate(x) && !x.IsLock)
				.Do(x => tapedObject = x);
		}

		public void MoveToObject()
		{
			OutingPlayerManager.Instance.PlayerController.MoveToSync(tapedObject.GetCurrentJoinPoint());
		}

		public bool Cancellation()
		{
			return tapedObject != null && tapedObject.Cancellation;
		}

		public bool Participate()
		{
			var actionPoint = tapedObject.GetCurrentActionPoint();

			// Refuses a second participation at the same action point index.
			if (tapedObject.IsParticipated(actionPoint.index))
			{
				return false;
			}
			var participationInfo = new ParticipationInfo(actionPoint, PhotonNetwork.player);

			if (tapedObject.IsSceneObject)
			{
				photonView.RPC("AddParticipationRpc", PhotonTargets.All, tapedObject.Id, participationInfo);
			}
			else
			{
				tapedObject.AddParticipation(participationInfo);
			}
			return true;
		}

		public bool BreakAway()
		{
			if (!tapedObject.IsParticipating)
			{
				return false;
			}

			if (tapedObject.IsSceneObject)
			{
				photonView.RPC("RemoveParticipationRpc", PhotonTargets.All, tapedObject.Id, PhotonNetwork.player);
			}
			else
			{
				tapedObject.RemoveParticipation(PhotonNetwork.player);
			}
			return true;
		}

		/// <summary>
		/// Same as BreakAway(), but for an object looked up by id. It returns false for unknown
		/// ids.
		/// </summary>
		public bool BreakAway(int id)
		{
			if (!nonTaskObjectMap.ContainsKey(id))
			{
				return false;
			}
			var controller = nonTaskObjectMap[id];

			if (!controller.IsParticipating)
			{
				return false;
			}

			if (controller.IsSceneObject)
			{
				photonView.RPC("RemoveParticipationRpc", PhotonTargets.All, id, PhotonNetwork.player);
			}
			else
			{
				controller.RemoveParticipation(PhotonNetwork.player);
			}
			return true;
		}

		public void InitAllSync(PhotonPlayer targetPlayer)
		{
			foreach (var controller in nonTaskObjectMap)
			{
				if (controller.Value.GetParticiptaionCount() > 0)
				{
					// Sends only objects that already have participants, and sends them to the
					// single target player.
					photonView.RPC("InitRpc", targetPlayer, controller.Value.ParticipationInfoList.ToArray(), controller.Key);
				}
			}
		}

		public bool IsJoinablePoint()
		{
			return tapedObject.IsJoinablePoint(OutingPlayerManager.Instance.PlayerController.CurrentPosition);
		}

		/// <summary>
		/// Each RPC handler ignores ids that are not in the map.
		/// </summary>
		[PunRPC]
		private void AddParticipationRpc(int id, ParticipationInfo participationInfo)
		{
			if (nonTaskObjectMap.ContainsKey(id))
			{
				nonTaskObjectMap[id].AddParticipation(participationInfo);
			}
		}

		[PunRPC]
		private void RemoveParticipationRpc(int id, PhotonPlayer removePlayer)
		{
			if (nonTaskObjectMap.ContainsKey(id))
			{
				nonTaskObjectMap[id].RemoveParticipation(removePlayer);
			}
		}

		[PunRPC]
		private void InitRpc(ParticipationInfo[] participationInfos, int id)
		{
			if (nonTaskObjectMap.ContainsKey(id))
			{
				var controller = nonTaskObjectMap[id];
				// Appends the received entries to whatever participation the object already holds.
				foreach (var info in participationInfos)
				{
					controller.AddParticipation(info);
				}
			}
		}
		#endregion

		#region Member variables.
		[SerializeField]
		private PhotonView _photonView;
		#endregion

		#region private
		private Dictionary<int, NonTaskObjectBaseController> nonTaskObjectMap = new Dictionary<int, NonTaskObjectBaseController>();
		private NonTaskObjectBaseController tapedObject;
		#endregion
	}
}
