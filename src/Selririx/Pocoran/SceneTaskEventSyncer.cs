/*
 * Keeps per-object task state in step across Photon clients, keyed by each object's mapped id.
 * Objects registered with Add wait in a pending map, and a one-second timer asks the master client
 * for each of them with a Spawn event. The peer that answers a Spawn either reuses the object's
 * existing view ID or allocates a new scene view ID, then replies to the asker with an Init event.
 * Handling Init, or a StartTask broadcast, moves the object into the initialized map, which ends
 * the timer's requests for it. Participate and BreakAway events change only objects that are
 * already initialized.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controllers.Quest;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;
using UniRx;

namespace Selririx.Pocoran
{
	public class SceneTaskEventSyncer
	{
		/// <summary>
		/// Objects that have been resolved, keyed by mapped id; a Spawn request for one of these is
		/// answered with its current data.
		/// </summary>
		private Dictionary<long,SceneTaskObjectBaseController> initializedSceneTaskObjects = new Dictionary<long, SceneTaskObjectBaseController>();
		/// <summary>
		/// Objects added through Add that are still pending; the timer sends a Spawn request for
		/// each one on every tick.
		/// </summary>
		private Dictionary<long,SceneTaskObjectBaseController> notInitializeSceneTaskObjects = new Dictionary<long, SceneTaskObjectBaseController>();
		private IDisposable checkDisposable = Disposable.Empty;

		/// <summary>
		/// Both the event handler and the interval subscription stay active until RemoveEvent
		/// undoes them.
		/// </summary>
		public SceneTaskEventSyncer()
		{
			PhotonNetwork.OnEventCall += OnEvent;
			checkDisposable = Observable.Interval(TimeSpan.FromSeconds(1)).Subscribe(_ =>
			{
				CheckNotInitializeObject();
			});
		}

		/// <summary>
		/// Requests repeat every second until an Init or StartTask moves the object out of the
		/// pending map.
		/// </summary>
		public void CheckNotInitializeObject()
		{
			if (notInitializeSceneTaskObjects.Count > 0)
			{
				foreach (var sceneTaskObject in notInitializeSceneTaskObjects)
				{
					SendSpawnEvent(sceneTaskObject.Value.MappedId);
				}
			}
		}

		public void RemoveEvent()
		{
			PhotonNetwork.OnEventCall -= OnEvent;
			checkDisposable.Dispose();
		}

		/// <summary>
		/// Dictionary.Add throws ArgumentException if the same mapped id is already pending.
		/// </summary>
		public void Add(SceneTaskObjectBaseController sceneTaskObject)
		{
			notInitializeSceneTaskObjects.Add(sceneTaskObject.MappedId,sceneTaskObject);
		}

		private void OnEvent(byte eventcode, object content, int senderid)
		{
			switch ((CustomEventCode)eventcode)
			{
				case CustomEventCode.Spawn:
				{
					var args = (Hashtable)content;
					// Every event handled here carries the mapped id under key 2.
					var mappedId = (long)args[(byte)2];
					if (initializedSceneTaskObjects.ContainsKey(mappedId))
					{
						var sceneTaskObject = initializedSceneTaskObjects[mappedId];
						SendInitInfo(senderid, sceneTaskObject);
					}
					else if (notInitializeSceneTaskObjects.ContainsKey(mappedId))
					{
						// The first Spawn request for a pending object makes this peer set the
						// group prefix, which is 0 when key 0 is missing, and allocate the view
						// ID, then resolve the object before replying.
						var sceneTaskObject = notInitializeSceneTaskObjects[mappedId];
						var groupNum = (short)0;
						if (args.ContainsKey((byte)0))
						{
							groupNum = (short)args[(byte)0];
						}
						sceneTaskObject.photonView.prefix = groupNum;
						var viewID = PhotonNetwork.AllocateSceneViewID();
						sceneTaskObject.photonView.instantiationId = viewID;
						sceneTaskObject.photonView.viewID = viewID;
						notInitializeSceneTaskObjects.Remove(mappedId);
						initializedSceneTaskObjects[mappedId] = sceneTaskObject;
						SendInitInfo(senderid, sceneTaskObject);
					}
					break;
				}
				
				case CustomEventCode.Init:
				{
					var args = (Hashtable)content;
					var mappedId = (long)args[(byte)2];
					// An Init for an object that is already initialized is ignored, so replies to
					// repeated Spawn requests apply only once.
					if (notInitializeSceneTaskObjects.ContainsKey(mappedId))
					{
						var sceneTaskObject = notInitializeSceneTaskObjects[mappedId];
			
						var groupNum = (short)0;
						if (args.ContainsKey((byte)0))
						{
							groupNum = (short)args[(byte)0];
						}
						sceneTaskObject.photonView.prefix = groupNum;
						var viewID = (int)args[(byte)3];
						sceneTaskObject.photonView.instantiationId = viewID;
						sceneTaskObject.photonView.viewID = viewID;

						sceneTaskObject.TaskCode = (long)args[(byte)4];
						sceneTaskObject.RequiredNum = (int)args[(byte)5];
						sceneTaskObject.Rarity = (PrizeRarity)(int)args[(byte)6];
						sceneTaskObject.HostPlayer = (PhotonPlayer)args[(byte)9];
						sceneTaskObject.SetParticipationInfos((ParticipationInfo[])args[(byte)8]);
						sceneTaskObject.JoinCount = (int)args[(byte)7];
						// CheckHelp runs after every field from the Init payload has been set.
						sceneTaskObject.CheckHelp();
						notInitializeSceneTaskObjects.Remove(mappedId);
						initializedSceneTaskObjects[mappedId] = sceneTaskObject;
					}

					break;
				}
				case CustomEventCode.StartTask:
				{
					var args = (Hashtable)content;
					var mappedId = (long)args[(byte)2];
					// A pending object is moved to the initialized map here, and the lookup that
					// follows finds it there in either case.
					SceneTaskObjectBaseController sceneTaskObject = null;
					if (notInitializeSceneTaskObjects.ContainsKey(mappedId))
					{
						sceneTaskObject = notInitializeSceneTaskObjects[mappedId];
						notInitializeSceneTaskObjects.Remove(mappedId);
						initializedSceneTaskObjects[mappedId] = sceneTaskObject;
					}

					if (initializedSceneTaskObjects.ContainsKey(mappedId))
					{
						sceneTaskObject = initializedSceneTaskObjects[mappedId];
					}

					if (sceneTaskObject != null)
					{
						sceneTaskObject.TaskCode = (long)args[(byte)3];
						sceneTaskObject.RequiredNum = (int)args[(byte)4];
						sceneTaskObject.Rarity = (PrizeRarity)(int)args[(byte)5];
						var participations = (ParticipationInfo)args[(byte)6];
						sceneTaskObject.AddParticipation(participations);
						// The host is taken from the participation sent with the start, so the
						// starter becomes the host.
						sceneTaskObject.HostPlayer = participations.photonPlayer;
					}
					break;
				}
				case CustomEventCode.Participate:
				{
					var args = (Hashtable)content;
					var mappedId = (long)args[(byte)2];
					if (initializedSceneTaskObjects.ContainsKey(mappedId))
					{
						var sceneTaskObject = initializedSceneTaskObjects[mappedId];
						var participations = (ParticipationInfo)args[(byte)3];
						// Participations without a player are dropped.
						if (participations.photonPlayer != null)
						{
							sceneTaskObject.AddParticipation(participations);
						}
					}
					break;
				}
				case CustomEventCode.BreakAway:
				{
					var args = (Hashtable)content;
					var mappedId = (long)args[(byte)2];
					if (initializedSceneTaskObjects.ContainsKey(mappedId))
					{
						var sceneTaskObject = initializedSceneTaskObjects[mappedId];
						sceneTaskObject.RemoveParticipation((PhotonPlayer)args[(byte)3]);
					}
					break;
				}
				case CustomEventCode.FinishTask:
				{
					break;
				}
			}
		}

		public void SendSpawnEvent(long mappedId)
		{
			// The request is not cached, so a request that is missed depends on the timer sending
			// it again.
			PhotonUtil.SendCustomEvent((byte)CustomEventCode.Spawn, ReceiverGroup.MasterClient,EventCaching.DoNotCache,mappedId);
		}

		private void SendInitInfo(int targetPlayer, SceneTaskObjectBaseController sceneTaskObject)
		{
			// Only the requesting player receives this, and the Init handler reads the values back
			// under keys 2 to 9.
			PhotonUtil.SendCustomEvent((byte)CustomEventCode.Init,new []{targetPlayer},EventCaching.DoNotCache,sceneTaskObject.MappedId,sceneTaskObject.photonView.viewID,sceneTaskObject.TaskCode,sceneTaskObject.RequiredNum,(int)sceneTaskObject.Rarity,sceneTaskObject.JoinCount,sceneTaskObject.ParticipationInfoList.ToArray(),sceneTaskObject.HostPlayer);
		}

		public void SendTaskInfo(long mappedId, long taskCode, int requiredNum, int rarity, ParticipationInfo participationInfo)
		{
			// ReceiverGroup.All includes the sender, so the local object is also updated through
			// OnEvent.
			PhotonUtil.SendCustomEvent((byte)CustomEventCode.StartTask, ReceiverGroup.All,EventCaching.DoNotCache, mappedId, taskCode, requiredNum, rarity,participationInfo);
		}

		public void SendParticipate(long mappedId, ActionPoint actionPoint)
		{
			PhotonUtil.SendCustomEvent((byte)CustomEventCode.Participate,ReceiverGroup.All,EventCaching.DoNotCache,mappedId,new ParticipationInfo(actionPoint, PhotonNetwork.player));
		}

		public void SendBreakAway(long mappedId)
		{
			PhotonUtil.SendCustomEvent((byte)CustomEventCode.BreakAway,ReceiverGroup.All,EventCaching.DoNotCache,mappedId,PhotonNetwork.player);
		}
	}
}
