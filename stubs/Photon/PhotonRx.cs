// Stand-in for PhotonRx (PUN callbacks as UniRx streams): a trigger component on the asking object receives PUN's callback
// messages (sent by the PhotonNetwork stand-in) and hands them on to the streams.
using System;
using UniRx;
using UnityEngine;

namespace PhotonRx
{
    public class ObservablePhotonTrigger : MonoBehaviour
    {
        internal readonly Subject<Unit> connectedToPhoton = new Subject<Unit>(), connectedToMaster = new Subject<Unit>(),
            joinedLobby = new Subject<Unit>(), leftLobby = new Subject<Unit>(), createdRoom = new Subject<Unit>(), joinedRoom = new Subject<Unit>(),
            leftRoom = new Subject<Unit>(), disconnected = new Subject<Unit>(), roomListUpdate = new Subject<Unit>(),
            joinRoomFailed = new Subject<Unit>(), randomJoinFailed = new Subject<Unit>(), createRoomFailed = new Subject<Unit>();
        internal readonly Subject<PhotonPlayer> playerConnected = new Subject<PhotonPlayer>(), playerDisconnected = new Subject<PhotonPlayer>(),
            masterSwitched = new Subject<PhotonPlayer>();
        internal readonly Subject<DisconnectCause> failedToConnect = new Subject<DisconnectCause>(), connectionFail = new Subject<DisconnectCause>();
        internal readonly Subject<PhotonMessageInfo> instantiate = new Subject<PhotonMessageInfo>();

        void OnConnectedToPhoton() => connectedToPhoton.OnNext(Unit.Default);
        void OnConnectedToMaster() => connectedToMaster.OnNext(Unit.Default);
        void OnJoinedLobby() => joinedLobby.OnNext(Unit.Default);
        void OnLeftLobby() => leftLobby.OnNext(Unit.Default);
        void OnCreatedRoom() => createdRoom.OnNext(Unit.Default);
        void OnJoinedRoom() => joinedRoom.OnNext(Unit.Default);
        void OnLeftRoom() => leftRoom.OnNext(Unit.Default);
        void OnDisconnectedFromPhoton() => disconnected.OnNext(Unit.Default);
        void OnReceivedRoomListUpdate() => roomListUpdate.OnNext(Unit.Default);
        void OnPhotonJoinRoomFailed(object[] codeAndMsg) => joinRoomFailed.OnNext(Unit.Default);
        void OnPhotonRandomJoinFailed(object[] codeAndMsg) => randomJoinFailed.OnNext(Unit.Default);
        void OnPhotonCreateRoomFailed(object[] codeAndMsg) => createRoomFailed.OnNext(Unit.Default);
        void OnPhotonPlayerConnected(PhotonPlayer p) => playerConnected.OnNext(p);
        void OnPhotonPlayerDisconnected(PhotonPlayer p) => playerDisconnected.OnNext(p);
        void OnMasterClientSwitched(PhotonPlayer p) => masterSwitched.OnNext(p);
        void OnFailedToConnectToPhoton(DisconnectCause c) => failedToConnect.OnNext(c);
        void OnConnectionFail(DisconnectCause c) => connectionFail.OnNext(c);
        void OnPhotonInstantiate(PhotonMessageInfo info) => instantiate.OnNext(info);
    }

}

/// <summary>PhotonRx's stream extensions (reachable without naming the PhotonRx namespace, as the files call them).</summary>
public static class PhotonTriggerExtensions
{
    static PhotonRx.ObservablePhotonTrigger T(Component c)
    {
        var t = c.GetComponent<PhotonRx.ObservablePhotonTrigger>();
        return t != null ? t : c.gameObject.AddComponent<PhotonRx.ObservablePhotonTrigger>();
    }
    public static IObservable<Unit> OnConnectedToPhotonAsObservable(this Component c) => T(c).connectedToPhoton;
    public static IObservable<Unit> OnJoinedLobbyAsObservable(this Component c) => T(c).joinedLobby;
    public static IObservable<Unit> OnLeftLobbyAsObservable(this Component c) => T(c).leftLobby;
    public static IObservable<Unit> OnJoinedRoomAsObservable(this Component c) => T(c).joinedRoom;
    public static IObservable<Unit> OnLeftRoomAsObservable(this Component c) => T(c).leftRoom;
    public static IObservable<Unit> OnDisconnectedFromPhotonAsObservable(this Component c) => T(c).disconnected;
    public static IObservable<Unit> OnReceivedRoomListUpdateAsObservable(this Component c) => T(c).roomListUpdate;
    public static IObservable<Unit> OnPhotonJoinRoomFailedAsObservable(this Component c) => T(c).joinRoomFailed;
    public static IObservable<PhotonPlayer> OnPhotonPlayerConnectedAsObservable(this Component c) => T(c).playerConnected;
    public static IObservable<PhotonPlayer> OnPhotonPlayerDisconnectedAsObservable(this Component c) => T(c).playerDisconnected;
    public static IObservable<PhotonPlayer> OnMasterClientSwitchedAsObservable(this Component c) => T(c).masterSwitched;
    public static IObservable<DisconnectCause> OnFailedToConnectToPhotonAsObservable(this Component c) => T(c).failedToConnect;
    public static IObservable<DisconnectCause> OnConnectionFailAsObservable(this Component c) => T(c).connectionFail;
    public static IObservable<PhotonMessageInfo> OnPhotonInstantiateAsObservable(this Component c) => T(c).instantiate;
}
