// Stand-in for Photon PUN classic (players, rooms, options, enums, PunRPC): plain holders of what PUN would hold offline.
using System;
using System.Collections.Generic;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }
public enum ReceiverGroup : byte { Others = 0, All = 1, MasterClient = 2 }
public enum EventCaching : byte
{
    DoNotCache = 0, MergeCache = 1, ReplaceCache = 2, RemoveCache = 3, AddToRoomCache = 4, AddToRoomCacheGlobal = 5,
    RemoveFromRoomCache = 6, RemoveFromRoomCacheForActorsLeft = 7, SliceIncreaseIndex = 10, SliceSetIndex = 11,
    SlicePurgeIndex = 12, SlicePurgeUpToIndex = 13
}
public enum LobbyType : byte { Default = 0, SqlLobby = 2, AsyncRandomLobby = 3 }
public enum DisconnectCause
{
    DisconnectByServerUserLimit = 1042, ExceptionOnConnect = 1023, DisconnectByServerTimeout = 1041, DisconnectByServerLogic = 1043,
    Exception = 1026, InvalidAuthentication = 0x7FFF - 2, MaxCcuReached = 0x7FFF - 10, InvalidRegion = 0x7FFF - 11,
    SecurityExceptionOnConnect = 1022, DisconnectByClientTimeout = 1040, InternalReceiveException = 1039, AuthenticationTicketExpired = 0x7FFF - 13
}

public class TypedLobby
{
    public string Name;
    public LobbyType Type;
    public static readonly TypedLobby Default = new TypedLobby();
    public TypedLobby() { Name = string.Empty; Type = LobbyType.Default; }
}

public class RoomOptions
{
    public bool isVisible = true;
    public bool isOpen = true;
    public byte maxPlayers;
    public Hashtable customRoomProperties;
    public string[] customRoomPropertiesForLobby = new string[0];
}

public class RaiseEventOptions
{
    public static readonly RaiseEventOptions Default = new RaiseEventOptions();
    public EventCaching CachingOption;
    public int[] TargetActors;
    public ReceiverGroup Receivers;
}

public class ServerSettings : ScriptableObject
{
    public enum HostingOption { NotSet = 0, PhotonCloud = 1, SelfHosted = 2, OfflineMode = 3, BestRegion = 4 }
    public HostingOption HostType = HostingOption.NotSet;
    public string AppID = "";
}

public class PhotonPlayer : IComparable<PhotonPlayer>
{
    public int ID { get; internal set; }
    public readonly bool isLocal;
    public string name;
    public Hashtable customProperties { get; internal set; } = new Hashtable();

    public PhotonPlayer(bool isLocal, int actorID, string name) { this.isLocal = isLocal; ID = actorID; this.name = name ?? ""; }

    public static PhotonPlayer Find(int ID)
    {
        PhotonPlayer p;
        return PhotonNetwork.networkingPeer.mActors.TryGetValue(ID, out p) ? p : null;
    }
    public int CompareTo(PhotonPlayer other) => other == null ? -1 : ID.CompareTo(other.ID);
    /// <summary>
    /// Unlike PUN, where two players are equal when their IDs match, this stub also requires the
    /// same isLocal. A remote player and the local player that share an ID therefore differ here.
    /// </summary>
    public override bool Equals(object p) => p is PhotonPlayer pp && pp.ID == ID && pp.isLocal == isLocal;
    public override int GetHashCode() => ID;
    public override string ToString() => string.IsNullOrEmpty(name) ? "#" + ID.ToString("00") : "'" + name + "'";
}

public class RoomInfo
{
    protected string nameField;
    protected Hashtable customPropertiesField = new Hashtable();
    protected byte maxPlayersField;
    protected bool openField = true, visibleField = true;
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();

    internal RoomInfo(string roomName, Hashtable properties)
    {
        nameField = roomName;
        if (properties != null) PhotonNetwork.MergeProperties(customPropertiesField, properties);
    }

    public string name => nameField;
    public Hashtable customProperties => customPropertiesField;
    public int playerCount => players.Count;
    public override string ToString() => "Room: '" + nameField + "' " + (visibleField ? "visible" : "hidden") + "," + (openField ? "open" : "closed") + " " + maxPlayersField + " players. customProps: " + customPropertiesField;
}

public class Room : RoomInfo
{
    internal Room(string roomName, RoomOptions options) : base(roomName, options?.customRoomProperties)
    {
        if (options != null)
        {
            maxPlayersField = options.maxPlayers; openField = options.isOpen; visibleField = options.isVisible;
            propertiesListedInLobby = options.customRoomPropertiesForLobby ?? new string[0];
        }
    }

    public new string name { get { return nameField; } internal set { nameField = value; } }
    /// <summary>
    /// Setting this changes only the field that GetRoomList reads. PUN also sends the new value to
    /// the server as a room property and warns when the room is not the one joined.
    /// </summary>
    public new bool visible { get { return visibleField; } set { visibleField = value; } }
    public string[] propertiesListedInLobby { get; private set; } = new string[0];
}

public struct PhotonMessageInfo
{
    readonly int timeInt;
    public readonly PhotonPlayer sender;
    public readonly PhotonView photonView;

    public PhotonMessageInfo(PhotonPlayer player, int timestamp, PhotonView view) { sender = player; timeInt = timestamp; photonView = view; }
    public double timestamp => (uint)timeInt / 1000.0;
    public override string ToString() => string.Format("[PhotonMessageInfo: Sender='{1}' Senttime={0}]", timestamp, sender);
}
