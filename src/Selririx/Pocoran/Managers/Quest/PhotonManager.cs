/*
 * Connects to Photon Cloud and puts the local player into a room, exposing Photon callbacks as
 * UniRx streams. Initialize must run first: it picks the app id from the staging flag, stores an
 * optional room id, registers custom types, and builds both the callback streams and
 * ConnectAndJoinObservable. Subscribing to that stream runs a coroutine that connects, tries the
 * remembered room, then tries a random room whose custom property matches the room key, and
 * finally creates such a room. Each step arms a one-shot result stream before it makes the Photon
 * call, then waits for that stream's first event; roomId carries the joined room's name across
 * attempts.
 */
using System.Collections;
using Selririx.Framework;
using JSONObject = Boomlagoon.JSON.JSONObject;
using LitJson;
using UnityEngine;
using System.IO;
using Selririx.Pocoran.Net;
using Selririx.Pocoran.Util;
using System.Collections.Generic;
using UnityEngine.Assertions;
using System;
using UnityEngine.Analytics;
using PhotonRx;
using UniRx;
using ExitGames.Client.Photon;

namespace Selririx.Pocoran.Managers.Quest
{
	public class PhotonManager : SingletonMonoBehaviour<PhotonManager>
	{
		public class DebugOutingSetting
		{
			public int maxJoinablePlayerInRoom = 10;

			public override string ToString()
			{
				return "[DebugOutingSetting] maxJoinablePlayerInRoom = " + maxJoinablePlayerInRoom;
			}
		}

		public bool removeRpcs;
		/// <summary>
		/// Name of the room to try first. It is set after a random join or room creation succeeds
		/// and cleared when joining it fails; Initialize overwrites it only when given a non-null
		/// id.
		/// </summary>
		public string roomId;
		
		/// <summary>
		/// These streams stay null until Initialize assigns them.
		/// </summary>
		public IObservable<bool> ConnectAndJoinObservable { get; private set; }
		public IObservable<Unit> OnLeftRoomObservable { get; private set; }
		public IObservable<Unit> OnJoinedRoomObservable { get; private set; }
		public IObservable<Unit> OnLeftLobbyObservable { get; private set; }
		public IObservable<Unit> OnPhotonJoinRoomFailedObservable { get; private set; }
		public IObservable<PhotonMessageInfo> OnPhotonInstantiateObservable { get; private set; }
		public IObservable<PhotonPlayer> OnPhotonPlayerConnectedObservable { get; private set; }

		public IObservable<Unit> OnConnectedToPhotonObservable { get; private set; }
		public IObservable<Unit> OnDisconnectedFromPhotonObservable { get; private set; }
		public IObservable<PhotonPlayer> OnPhotonPlayerDisconnectedObservable { get; private set; }
		public IObservable<PhotonPlayer> OnMasterClientSwitchObservable { get; private set; }
		public IObservable<DisconnectCause> OnConnectionFailObservable { get; private set; }

		/// <summary>
		/// プレイヤー
		/// </summary>
		public int maxPlayerValue = 20;

		private readonly string HonbanAppID = "YOUR_PHOTON_PRODUCTION_APP_ID";
		private readonly string TestAppID = "YOUR_PHOTON_STAGING_APP_ID";

		/// <summary>
		/// Reads maxJoinablePlayerInRoom from a JSON file in the cache directory. Any read or parse
		/// exception is logged and shown in an error popup. In that case, and when parsing yields
		/// null, a new setting with the default of 10 is returned.
		/// </summary>
		public static DebugOutingSetting GetDebugOutingSetting() {
			DebugOutingSetting result = null;
			try
			{
				var outingSettingJson =	File.ReadAllText(Path.Combine(Selririx.Pocoran.Utils.PersistenceUtility.GetAbsoluteCachePath(), "__debug_outing_setting.json"));
				result = JsonUtility.FromJson<DebugOutingSetting> (outingSettingJson);
			}
			catch (Exception e)
			{
				Debug.LogWarning ("cannot read debug outing setting." + e);
				Selririx.Framework.SingletonMonoBehaviour<PopupManager>.Instance.ShowErrorPopup("cannot read debug outing setting." + e, () => {
					return;
				} );

			}
			if (result == null) {
				return new DebugOutingSetting ();
			}
			return result;
		}

		private void LoadDebugOutingSetting()
		{
			var dos = GetDebugOutingSetting ();
			Debug.Log ("----- LoadDebugOutingSetting " + dos);
			// Replaces the default room size of 20 that JoinRandomRoom and CreateRoom use.
			this.maxPlayerValue = dos.maxJoinablePlayerInRoom;
		}

		public void Initialize(string roomKey, string roomId = null)
		{
		// Serverの接続先のアプリの選択
					var serverSettings = PhotonNetwork.PhotonServerSettings;
					if (Selririx.Pocoran.Common.GlobalSettings.IsStaging) {
						serverSettings.AppID = this.TestAppID;
					} else {
						serverSettings.AppID = this.HonbanAppID;
					}
					serverSettings.HostType = ServerSettings.HostingOption.PhotonCloud;

			if (roomId != null) {
				this.roomId = roomId;
			}

			PhotonUtil.RegisterCustomType();

			// With lobby auto-join on, a successful connection raises the joined-lobby callback
			// that CreateConnectLobbyObservable waits for.
			PhotonNetwork.autoJoinLobby = true;

			//// Publicな変数にストリームを代入
			this.OnJoinedRoomObservable = this.OnJoinedRoomAsObservable();
			this.OnLeftRoomObservable = this.OnLeftRoomAsObservable();
			this.OnLeftLobbyObservable = this.OnLeftLobbyAsObservable();
			this.OnPhotonJoinRoomFailedObservable = this.OnPhotonJoinRoomFailedAsObservable();
			this.OnPhotonInstantiateObservable = this.OnPhotonInstantiateAsObservable();
			this.OnConnectedToPhotonObservable = this.OnConnectedToPhotonAsObservable();
			this.OnDisconnectedFromPhotonObservable = this.OnDisconnectedFromPhotonAsObservable();
			this.OnMasterClientSwitchObservable = this.OnMasterClientSwitchedAsObservable();
			this.OnConnectionFailObservable = this.OnConnectionFailAsObservable();
			this.OnPhotonPlayerDisconnectedObservable = this.OnPhotonPlayerDisconnectedAsObservable();
			this.OnPhotonPlayerConnectedObservable = this.OnPhotonPlayerConnectedAsObservable();
			// FromMicroCoroutine handles only yield return null, so ConnectAndJoinCoroutine polls
			// HasResult each frame instead of yielding the yield instructions. Nothing runs until
			// the stream is subscribed.
			var connectedAndJoinedSource = Observable.FromMicroCoroutine<bool>(observer => ConnectAndJoinCoroutine(observer, roomKey));
			this.ConnectAndJoinObservable = connectedAndJoinedSource.Retry(1);
		}

		/// <summary>
		/// Connects without joining a room and emits true once the lobby is joined; a
		/// DisconnectCause from the connect stream ends it with OnError instead.
		/// </summary>
		private IEnumerator ConnectCoroutine(IObserver<bool> observer)
		{
			PhotonNetwork.offlineMode = false;

			// The stream is connected before ConnectUsingSettings so that a callback raised during
			// the connect is not missed; PublishLast keeps the first value for the later wait.
			var loginStream = this.CreateConnectLobbyObservable();
			loginStream.Connect();
			PhotonNetwork.ConnectUsingSettings(
				"0.1");
			object result = null;
			yield return loginStream.StartAsCoroutine(x => result = x, ex => { });
			if (result is DisconnectCause)
			{
				observer.OnError(null);
				observer.OnCompleted();
				yield break;
			}
			observer.OnNext(true);
			observer.OnCompleted();
		}

		/// <summary>
		/// Uses the same join order as ConnectAndJoinCoroutine (the remembered room, then a random
		/// room by roomKey) but never creates a room; if both fail it ends with OnError.
		/// </summary>
		private IEnumerator JoinRoomCoroutine(IObserver<bool> observer, string roomKey)
		{
			bool isJoined = false;
			if (roomId != null)
			{
				var joinRoomStream = this.CreateJoinRoomObservable();
				joinRoomStream.Connect();
				PhotonNetwork.JoinRoom(roomId);
				yield return joinRoomStream.StartAsCoroutine(x => isJoined = x);
				if (isJoined)
				{
					observer.OnNext(true);
					observer.OnCompleted();
					yield break;
				}
				roomId = null;
			}

			var joinRandomRoomStream = this.CreateJoinRoomObservable();
			joinRandomRoomStream.Connect();
			JoinRandomRoom(roomKey);
			yield return joinRandomRoomStream.StartAsCoroutine(x => isJoined = x);
			if (isJoined)
			{
				observer.OnNext(true);
				observer.OnCompleted();
				roomId = PhotonNetwork.room.name;
				yield break;
			}

			observer.OnError(null);
			observer.OnCompleted();
		}

		/// <summary>
		/// Example: roomId "r1" names a room that no longer exists, so the join fails and roomId is
		/// cleared. A random join with roomKey is tried next; if no room matches, a new room is
		/// created and its server-assigned name is stored in roomId.
		/// </summary>
		private IEnumerator ConnectAndJoinCoroutine(IObserver<bool> observer, string roomKey)
        {
			var loginStream = this.CreateConnectLobbyObservable();
			loginStream.Connect();

			PhotonNetwork.ConnectUsingSettings("1.0");

			var loginYI = loginStream.ToYieldInstruction();

			while (!loginYI.HasResult) {
				yield return null;
			}

			var result = loginYI.Result;

			// A failed connection emits false before the error, so subscribers see false and then
			// OnError.
			if (result is DisconnectCause)
			{
				UnityEngine.Debug.LogError (result);
				observer.OnNext (false);
				observer.OnError(null);
				yield break;
			}
			bool isJoined = false;
			if (roomId != null)
			{
				var joinRoomStream = this.CreateJoinRoomObservable();
				joinRoomStream.Connect();
				PhotonNetwork.JoinRoom(roomId);

				var joinYI = joinRoomStream.ToYieldInstruction();

				while (!joinYI.HasResult) {
					yield return null;
				}
				isJoined = joinYI.Result;
				if (isJoined)
				{
					observer.OnNext(true);
					observer.OnCompleted();
					yield break;
				}
				// Clearing roomId stops a later attempt from retrying a room that just refused the
				// join.
				roomId = null;
			}
			var joinRandomRoomStream = this.CreateJoinRoomObservable();
			joinRandomRoomStream.Connect();
			JoinRandomRoom(roomKey);

			var joinRandomYI = joinRandomRoomStream.ToYieldInstruction();

			while (!joinRandomYI.HasResult) {
				yield return null;
			}

			if (joinRandomYI.Result)
			{
				observer.OnNext(true);
				observer.OnCompleted();
				// Keeping the joined room's name makes the next connect try that room first.
				roomId = PhotonNetwork.room.name;
				yield break;
			}

			var joinRoom = CreateJoinRoomObservable();
			joinRoom.Connect();
			CreateRoom(roomKey);

			var sJoinYI = joinRoom.ToYieldInstruction();

			while (!sJoinYI.HasResult) {
				yield return null;
			}

			if (sJoinYI.Result) {
				observer.OnNext (true);
				observer.OnCompleted ();
				roomId = PhotonNetwork.room.name;
				yield break;
			}


			observer.OnError(null);
			observer.OnCompleted();
        }

		/// <summary>
		/// The room key is set as a player property and also used as the expected room property, so
		/// only rooms created with the same key (see CreateRoom) match. maxPlayerValue is cast to
		/// byte, so a value of 300 becomes 44.
		/// </summary>
		public void JoinRandomRoom(string roomKey)
		{
			var customProperty = new ExitGames.Client.Photon.Hashtable();
			customProperty.Add(PhotonUtil.RoomCustomKey, roomKey);

			PhotonNetwork.SetPlayerCustomProperties(customProperty);
			PhotonNetwork.JoinRandomRoom(customProperty, (byte)maxPlayerValue);
		}

		public void CreateRoom(string roomKey)
		{
			var roomOption = new RoomOptions();
			var myCustomProperty = new ExitGames.Client.Photon.Hashtable();
			myCustomProperty.Add(PhotonUtil.RoomCustomKey, roomKey);

			roomOption.isVisible = true;
			roomOption.isOpen = true;
			roomOption.maxPlayers = (byte)maxPlayerValue;
			roomOption.customRoomProperties = myCustomProperty;
			// Exposing the key to the lobby is what lets JoinRandomRoom's property filter match
			// this room.
			roomOption.customRoomPropertiesForLobby = new string[] { PhotonUtil.RoomCustomKey };

			// A null name lets the Photon server choose a unique room name.
			PhotonNetwork.CreateRoom(null, roomOption, TypedLobby.Default);
		}

		public IObservable<bool> ConnectLobbyAsObservable()
		{
			return Observable.FromCoroutine<bool>(observer =>
				ConnectCoroutine(observer)
			);
		}

		/// <summary>
		/// The Where filter passes a true value only if PhotonNetwork.inRoom holds at that moment.
		/// </summary>
		public IObservable<bool> JoinRoomAsObservable(string roomKey)
		{
			return Observable.FromCoroutine<bool>(
				observer => JoinRoomCoroutine(observer, roomKey))
				.Where(_ =>
				{
					return PhotonNetwork.inRoom;
				});
		}

		/// <summary>
		/// The single result is whichever comes first: joined-lobby (Unit) or failed-to-connect
		/// (DisconnectCause). Callers tell the two apart by type and must call Connect before
		/// triggering the Photon call.
		/// </summary>
		private IConnectableObservable<object> CreateConnectLobbyObservable() {
			return Observable.Merge(
				this.OnJoinedLobbyAsObservable().Cast<Unit, object>(),
				this.OnFailedToConnectToPhotonAsObservable().Cast<DisconnectCause, object>())
				.FirstOrDefault()
				.PublishLast();
		}

		/// <summary>
		/// The single result is the first of: random-join failure (false), join failure (false) or
		/// joined room (true). Each join attempt builds a fresh stream.
		/// </summary>
		private IConnectableObservable<bool> CreateJoinRoomObservable()
		{
			return Observable.Merge(
				this.OnPhotonRandomJoinFailedAsObservable().Select(_ => false),
				this.OnPhotonJoinRoomFailedAsObservable().Select(_ => false),
				this.OnJoinedRoomAsObservable().Select(_ => true))
				.FirstOrDefault()
				.PublishLast();
		}
	}
}
