/*
 * Connects the client to Photon and places it in a room whose custom key matches a caller-supplied
 * key, either by joining an existing room or by creating one. Initialize picks the app ID for the
 * current environment, sets cloud hosting, registers custom types and turns on automatic lobby
 * joining, so it has to run before ConnectAndJoin. ConnectAndJoin wraps a coroutine that drops any
 * live session, reconnects and waits for both the lobby and the first room-list update. It then
 * tries the remembered RoomId, then up to four shuffled picks from the list, and finally creates a
 * room. Lazily cached observables expose Photon callbacks to other code, and RoomId carries the
 * last joined room from one call to the next.
 */
using ExitGames.Client.Photon;
using Selririx.Framework;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Controllers.Quest;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;
using PhotonRx;
using System;
using System.Collections;
using System.Linq;
using UniRx;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Selririx.Pocoran.Manager
{
	public class PhotonManager : SingletonMonoBehaviour<PhotonManager>
	{
		/// <summary>
		/// Caps the player count of rooms accepted in the second matching pass. It starts at 20 and
		/// is overwritten by LoadDebugOutingSetting.
		/// </summary>
		public int MaxPlayerValue
		{
			get
			{
				return maxPlayerValue;
			}
		}

		public string RoomId { get; set; }
        
		public IObservable<Unit> OnLeftRoomObservable
		{
			get
			{
				IObservable<Unit> result;
				// Each callback observable is built on first access and cached in its backing
				// field, so later callers all get the same observable object.
				if ((result = onLeftRoomObservable) == null)
				{
					result = (onLeftRoomObservable = this.OnLeftRoomAsObservable());
				}
				return result;
			}
		}

		public IObservable<Unit> OnJoinedRoomObservable
		{
			get
			{
				IObservable<Unit> result;
				if ((result = onJoinedRoomObservable) == null)
				{
					result = (onJoinedRoomObservable = this.OnJoinedRoomAsObservable());
				}
				return result;
			}
		}

		public IObservable<Unit> OnLeftLobbyObservable
		{
			get
			{
				IObservable<Unit> result;
				if ((result = onLeftLobbyObservable) == null)
				{
					result = (onLeftLobbyObservable = this.OnLeftLobbyAsObservable());
				}
				return result;
			}
		}

		public IObservable<Unit> OnPhotonJoinRoomFailedObservable
		{
			get
			{
				IObservable<Unit> result;
				if ((result = onPhotonJoinRoomFailedObservable) == null)
				{
					result = (onPhotonJoinRoomFailedObservable = this.OnPhotonJoinRoomFailedAsObservable());
				}
				return result;
			}
		}

		public IObservable<PhotonMessageInfo> OnPhotonInstantiateObservable
		{
			get
			{
				IObservable<PhotonMessageInfo> result;
				if ((result = onPhotonInstantiateObservable) == null)
				{
					result = (onPhotonInstantiateObservable = this.OnPhotonInstantiateAsObservable());
				}
				return result;
			}
		}

		public IObservable<PhotonPlayer> OnPhotonPlayerConnectedObservable
		{
			get
			{
				IObservable<PhotonPlayer> result;
				if ((result = onPhotonPlayerConnectedObservable) == null)
				{
					result = (onPhotonPlayerConnectedObservable = this.OnPhotonPlayerConnectedAsObservable());
				}
				return result;
			}
		}

		public IObservable<Unit> OnConnectedToPhotonObservable
		{
			get
			{
				IObservable<Unit> result;
				if ((result = onConnectedToPhotonObservable) == null)
				{
					result = (onConnectedToPhotonObservable = this.OnConnectedToPhotonAsObservable());
				}
				return result;
			}
		}

		public IObservable<Unit> OnDisconnectedFromPhotonObservable
		{
			get
			{
				IObservable<Unit> result;
				if ((result = onDisconnectedFromPhotonObservable) == null)
				{
					result = (onDisconnectedFromPhotonObservable = this.OnDisconnectedFromPhotonAsObservable());
				}
				return result;
			}
		}

		public IObservable<PhotonPlayer> OnPhotonPlayerDisconnectedObservable
		{
			get
			{
				IObservable<PhotonPlayer> result;
				if ((result = onPhotonPlayerDisconnectedObservable) == null)
				{
					result = (onPhotonPlayerDisconnectedObservable = this.OnPhotonPlayerDisconnectedAsObservable());
				}
				return result;
			}
		}

		public IObservable<PhotonPlayer> OnMasterClientSwitchObservable
		{
			get
			{
				IObservable<PhotonPlayer> result;
				if ((result = onMasterClientSwitchObservable) == null)
				{
					result = (onMasterClientSwitchObservable = this.OnMasterClientSwitchedAsObservable());
				}
				return result;
			}
		}

		public IObservable<DisconnectCause> OnConnectionFailObservable
		{
			get
			{
				IObservable<DisconnectCause> result;
				if ((result = onConnectionFailObservable) == null)
				{
					result = (onConnectionFailObservable = this.OnConnectionFailAsObservable());
				}
				return result;
			}
		}

		/// <summary>
		/// Reads a fixed-name JSON file under the cache path. Any read or parse error is logged and
		/// shown in an error popup whose close callback does nothing. If nothing was parsed, a
		/// default instance is returned, so callers never receive null.
		/// </summary>
		public static DebugOutingSetting GetDebugOutingSetting()
		{
			DebugOutingSetting debugOutingSetting = null;
			try
			{
				string text = System.IO.File.ReadAllText(System.IO.Path.Combine(PersistenceUtility.GetAbsoluteCachePath(), "__debug_outing_setting.json"));
				debugOutingSetting = JsonUtility.FromJson<DebugOutingSetting>(text);
			}
			catch (Exception ex)
			{
				Debug.LogWarning("cannot read debug outing setting." + ex);
				SingletonMonoBehaviour<PopupManager>.Instance.ShowErrorPopup("cannot read debug outing setting." + ex, delegate
				{
				});
			}
			if (debugOutingSetting == null)
			{
				return new DebugOutingSetting();
			}
			return debugOutingSetting;
		}

		private void LoadDebugOutingSetting()
		{
			DebugOutingSetting debugOutingSetting = GetDebugOutingSetting();
			Debug.Log("----- LoadDebugOutingSetting " + debugOutingSetting);
			// When the file could not be read, the default setting lowers the cap from the initial
			// 20 to 10.
			maxPlayerValue = debugOutingSetting.maxJoinablePlayerInRoom;
		}

		/// <summary>
		/// Changes the shared PhotonNetwork.PhotonServerSettings that ConnectUsingSettings reads
		/// later. Development and Development2 share one app ID, Staging has its own, and every
		/// other environment falls to the default branch.
		/// </summary>
		public void Initialize(string roomId = null)
		{
			ServerSettings serverSettings = PhotonNetwork.PhotonServerSettings;
			switch (GlobalSettings.GetEnvironment())
			{
			case GlobalSettings.Env.Development:
			case GlobalSettings.Env.Development2:
				serverSettings.AppID = this.DevAppID;
				break;
			case GlobalSettings.Env.Staging:
				serverSettings.AppID = this.StgAppID;
				break;
			default:
				serverSettings.AppID = this.HonbanAppID;
				break;
			}
			serverSettings.HostType = ServerSettings.HostingOption.PhotonCloud;
			if (FieldWorker.Working && FieldWorker.ConnectPhotonCloud)
			{
				serverSettings.HostType = ServerSettings.HostingOption.PhotonCloud;
			}
			// A null roomId leaves any RoomId from an earlier join in place rather than clearing
			// it.
			if (roomId != null)
			{
				this.RoomId = roomId;
			}
			PhotonUtil.RegisterCustomType();
			// With autoJoinLobby on, connecting leads to OnJoinedLobby, which is the success
			// signal CreateConnectLobbyObservable waits for.
			PhotonNetwork.autoJoinLobby = true;
		}

		/// <summary>
		/// Returns a cold observable: the coroutine starts on subscription and runs in the Update
		/// micro-coroutine loop. It emits one Unit and completes after a successful join, or errors
		/// if connecting or joining fails.
		/// </summary>
		public IObservable<Unit> ConnectAndJoin(string roomKey)
		{
			return Observable.FromMicroCoroutine<Unit>((IObserver<Unit> observer) => this.ConnectAndJoinCoroutine(observer, roomKey), FrameCountType.Update);
		}

		private IEnumerator ConnectAndJoinCoroutine(IObserver<Unit> observer, string roomKey)
		{
			IObservable<Unit> onReceivedRoomListUpdateAsObservable = from _ in this.OnReceivedRoomListUpdateAsObservable()
			select _;
			// ToYieldInstruction subscribes at once, so this waiter is listening before the
			// connection starts and cannot miss the first room-list update.
			ObservableYieldInstruction<Unit> onUpdateRoomListYi = onReceivedRoomListUpdateAsObservable.FirstOrDefault<Unit>().ToYieldInstruction(false);
			if (PhotonNetwork.connected)
			{
				PhotonNetwork.Disconnect();
			}
			// Like the room-list waiter, this subscribes before ConnectUsingSettings, so a fast
			// callback is not lost.
			ObservableYieldInstruction<object> connectYi = this.CreateConnectLobbyObservable().ToYieldInstruction(false);
			PhotonNetwork.ConnectUsingSettings(GlobalSettings.PhotonRoomVersion);
			while (!connectYi.HasResult)
			{
				yield return null;
			}
			object result = connectYi.Result;
			// A null result means the merged stream completed without a value, and a
			// DisconnectCause means the connection failed first. In both cases the observer errors
			// and the coroutine stops.
			if (result == null || result is DisconnectCause)
			{
				observer.OnError(new Exception("DisconnectCause"));
				yield break;
			}
			while (!onUpdateRoomListYi.HasResult)
			{
				yield return null;
			}
			RoomInfo[] roomList = PhotonNetwork.GetRoomList();
			// First pass: rejoin the remembered room, but only if it is still listed and its key
			// matches.
			if (this.RoomId != null)
			{
				RoomInfo currentRoom = roomList.FirstOrDefault((RoomInfo x) => x != null && x.name == this.RoomId);
				if (currentRoom != null && this.IsMatchingRoomKey(currentRoom, roomKey))
				{
					ObservableYieldInstruction<bool> joinRoomYi = this.CreateJoinRoomObservable().ToYieldInstruction(false);
					PhotonNetwork.JoinRoom(this.RoomId);
					while (!joinRoomYi.HasResult)
					{
						yield return null;
					}
					if (joinRoomYi.Result)
					{
						observer.OnNext(Unit.Default);
						observer.OnCompleted();
						yield break;
					}
					// A failed rejoin forgets the room, so the next call skips this pass.
					this.RoomId = null;
				}
			}
		    // Second pass, with up to four attempts. Each attempt refreshes the list and orders it
		    // by fresh GUIDs, making the pick among candidates random. It prefers a room with at
		    // most idealPlayerValue players, then any room below MaxPlayerValue. Example: with
		    // rooms of 18 and 12 players and a cap of 20, the 12-player room is chosen. An empty
		    // list skips straight to creating a room.
		    int joinRetryCount = 0;
            while (roomList.Length > 0 && joinRetryCount < 4)
            {
                roomList = PhotonNetwork.GetRoomList();
                RoomInfo[] suffleRoomList = (from i in roomList
                                             orderby Guid.NewGuid()
                                             select i).ToArray();
                RoomInfo roomInfo = suffleRoomList.FirstOrDefault((RoomInfo x) => x != null && x.playerCount <= this.idealPlayerValue && this.IsMatchingRoomKey(x, roomKey));
                if (roomInfo == null)
                {
                    roomInfo = suffleRoomList.FirstOrDefault((RoomInfo x) => x != null && x.playerCount < this.MaxPlayerValue && this.IsMatchingRoomKey(x, roomKey));
                }
                if (roomInfo != null && this.IsMatchingRoomKey(roomInfo, roomKey))
                {
                    ObservableYieldInstruction<bool> joinRoomYi = this.CreateJoinRoomObservable().ToYieldInstruction(false);
                    PhotonNetwork.JoinRoom(roomInfo.name);
                    while (!joinRoomYi.HasResult)
                    {
                        yield return null;
                    }
                    if (joinRoomYi.Result)
                    {
                        observer.OnNext(Unit.Default);
                        observer.OnCompleted();
						// Records the joined room so the next call's first pass can try it again.
						this.RoomId = PhotonNetwork.room.name;
                        yield break;
                    }
                    // A failed join is reported to analytics and still counts as one of the four
                    // attempts.
                    ColomeGAUtil.LogEventWithCustomDim(ColomeGAEvent.Category.Error.ToString(), "Photon", "RoomJoinFailed1 [Room]:" + roomInfo);
                }
                joinRetryCount++;
            }
			// Last resort: create a room carrying this key. Photon joins the creator to the new
			// room, so the same join-result observable reports success.
			ObservableYieldInstruction<bool> joinRoomYiByCreate = this.CreateJoinRoomObservable().ToYieldInstruction(false);
			this.CreateRoom(roomKey);
			while (!joinRoomYiByCreate.HasResult)
			{
				yield return null;
			}
			if (joinRoomYiByCreate.Result)
			{
                observer.OnNext(Unit.Default);
                observer.OnCompleted();
				this.RoomId = PhotonNetwork.room.name;
				yield break;
			}
			observer.OnError(new Exception("JoinRoom Failed"));
			yield break;
		}

		/// <summary>
		/// The key goes into a custom property that is also published to the lobby, which is how
		/// other clients' IsMatchingRoomKey can read it from the room list. Capacity is
		/// maxPlayerValue plus warpBufferValue, e.g. 20 + 5 = 25, and the byte cast wraps any sum
		/// above 255. A null name lets the server assign one.
		/// </summary>
		private void CreateRoom(string roomKey)
		{
			RoomOptions roomOptions = new RoomOptions();
			Hashtable hashtable = new Hashtable();
			hashtable.Add(PhotonUtil.RoomCustomKey, roomKey);
			roomOptions.maxPlayers = (byte)(this.maxPlayerValue + this.warpBufferValue);
			roomOptions.isVisible = true;
			roomOptions.isOpen = true;
			roomOptions.customRoomProperties = hashtable;
			roomOptions.customRoomPropertiesForLobby = new string[]
			{
				PhotonUtil.RoomCustomKey
			};
			PhotonNetwork.CreateRoom(null, roomOptions, TypedLobby.Default);
		}

		/// <summary>
		/// Emits whichever comes first: a lobby join as a Unit or a connection failure as a
		/// DisconnectCause. Both are boxed to object so the coroutine can tell them apart by type.
		/// FirstOrDefault yields null if the stream completes empty.
		/// </summary>
		private IObservable<object> CreateConnectLobbyObservable()
		{
			return (from _ in Observable.Merge<object>(new IObservable<object>[]
			{
				this.OnJoinedLobbyAsObservable().Cast<Unit, object>(null),
				this.OnFailedToConnectToPhotonAsObservable().Cast<DisconnectCause, object>(null)
			})
			select _).FirstOrDefault<object>();
		}

		/// <summary>
		/// Resolves to true on the first OnJoinedRoom and to false on the first join failure,
		/// whichever arrives first.
		/// </summary>
		private IObservable<bool> CreateJoinRoomObservable()
		{
			return (from _ in Observable.Merge<bool>(new IObservable<bool>[]
			{
				from _ in this.OnPhotonJoinRoomFailedAsObservable()
				select false,
				from _ in this.OnJoinedRoomAsObservable()
				select true
			})
			select _).FirstOrDefault<bool>();
		}

		/// <summary>
		/// A room without the key property matches any key. Otherwise the stored value must equal
		/// roomKey under string equality, so a null key matches only a null stored value.
		/// </summary>
		private bool IsMatchingRoomKey(RoomInfo room, string roomKey)
		{
			Hashtable customProperties = room.customProperties;
			return !customProperties.ContainsKey(PhotonUtil.RoomCustomKey) || roomKey == (string)customProperties[PhotonUtil.RoomCustomKey];
		}

		private IObservable<Unit> onLeftRoomObservable;

		private IObservable<Unit> onJoinedRoomObservable;

		private IObservable<Unit> onLeftLobbyObservable;

		private IObservable<Unit> onPhotonJoinRoomFailedObservable;

		private IObservable<PhotonMessageInfo> onPhotonInstantiateObservable;

		private IObservable<PhotonPlayer> onPhotonPlayerConnectedObservable;

		private IObservable<Unit> onConnectedToPhotonObservable;

		private IObservable<Unit> onDisconnectedFromPhotonObservable;

		private IObservable<PhotonPlayer> onPhotonPlayerDisconnectedObservable;

		private IObservable<PhotonPlayer> onMasterClientSwitchObservable;

		private IObservable<DisconnectCause> onConnectionFailObservable;

		private readonly string HonbanAppID = "YOUR_PHOTON_APP_ID_PRODUCTION";

		private readonly string StgAppID = "YOUR_PHOTON_APP_ID_STAGING";

		private readonly string DevAppID = "YOUR_PHOTON_APP_ID_DEVELOPMENT";

		/// <summary>
		/// Matchmaking cap: rooms at or above this count are not joined in the second pass.
		/// </summary>
		private int maxPlayerValue = 20;

		/// <summary>
		/// Extra capacity added on top of maxPlayerValue when a room is created.
		/// </summary>
		private int warpBufferValue = 5;

		/// <summary>
		/// Preferred upper bound on a room's player count during matching.
		/// </summary>
		private int idealPlayerValue = 15;

		/// <summary>
		/// Marked Serializable so JsonUtility can fill it. A default-built instance has a cap of
		/// 10.
		/// </summary>
		[Serializable]
		public class DebugOutingSetting
		{
			public override string ToString()
			{
				return "[DebugOutingSetting] maxJoinablePlayerInRoom = " + this.maxJoinablePlayerInRoom;
			}

			public int maxJoinablePlayerInRoom = 10;
		}
	}
}
