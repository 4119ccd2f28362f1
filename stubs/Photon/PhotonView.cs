// Stand-in for Photon PUN classic (PhotonView, Photon.MonoBehaviour, Photon.PunBehaviour): a view's RPCs reach the [PunRPC]
// methods of its own object's components here (all targets that include this client); nothing goes to other clients.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// PUN's Photon.MonoBehaviour gives subclasses a photonView property that finds the
        /// object's PhotonView. Here there is only this private field, which is never set, so
        /// subclasses get no such property.
        /// </summary>
        PhotonView view;
    }
}

public class PhotonView : Photon.MonoBehaviour
{
    public int ownerId;
    public int prefix = -1;
    public int instantiationId;
    public object[] instantiationData;
    [SerializeField] int viewIdField;

    /// <summary>
    /// Setting the ID only derives ownerId from it, for example 2005 gives owner 2. PUN also
    /// registers with the networking peer a view that has awoken and still had ID 0, which this
    /// stub never does.
    /// </summary>
    public int viewID { get { return viewIdField; } set { ownerId = value / PhotonNetwork.MAX_VIEW_IDS; viewIdField = value; } }
    public bool isSceneView => ownerId == 0;
    public PhotonPlayer owner => PhotonPlayer.Find(ownerId);
    public bool isOwnerActive => ownerId != 0 && PhotonNetwork.networkingPeer.mActors.ContainsKey(ownerId);
    public bool isMine => ownerId == PhotonNetwork.player.ID || (!isOwnerActive && PhotonNetwork.isMasterClient);

    public static PhotonView Get(Component component) => component == null ? null : component.GetComponent<PhotonView>();

    /// <summary>Calls the RPC on this client's object when the targets include this client (ViaServer: on the next frame).</summary>
    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        var me = PhotonNetwork.player;
        switch (target)
        {
            case PhotonTargets.All:
            case PhotonTargets.AllBuffered:
                ExecuteRpc(methodName, parameters, me);
                break;
            case PhotonTargets.AllViaServer:
            case PhotonTargets.AllBufferedViaServer:
                if (PhotonNetwork.inRoom) PhotonNetwork.Post(() => { if (this != null) ExecuteRpc(methodName, parameters, me); });
                else ExecuteRpc(methodName, parameters, me);
                break;
            case PhotonTargets.MasterClient:
                if (PhotonNetwork.isMasterClient || !PhotonNetwork.inRoom) ExecuteRpc(methodName, parameters, me);
                break;
        }
    }

    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
    {
        if (targetPlayer != null && targetPlayer.isLocal) ExecuteRpc(methodName, parameters, PhotonNetwork.player);
    }

    /// <summary>Invokes the [PunRPC] method so named on each component of this object (an extra last PhotonMessageInfo parameter is filled).</summary>
    public void ExecuteRpc(string methodName, object[] parameters, PhotonPlayer sender)
    {
        parameters = parameters ?? new object[0];
        var info = new PhotonMessageInfo(sender, PhotonNetwork.networkingPeer.ServerTimeInMilliSeconds, this);
        bool found = false;
        foreach (var mb in GetComponents<UnityEngine.MonoBehaviour>())
        {
            if (mb == null) continue;
            foreach (var m in RpcMethods(mb.GetType(), methodName))
            {
                var args = Arguments(m.GetParameters(), parameters, info);
                if (args == null) continue;
                found = true;
                var result = m.Invoke(mb, args);
                if (result is IEnumerator co) mb.StartCoroutine(co);
                break;
            }
        }
        if (!found)
            Debug.LogError("PhotonView with ID " + viewID + " has no method \"" + methodName + "\" marked with the [PunRPC](C#) or @RPC(JS) property! Args: " + parameters.Length);
    }

    static readonly Dictionary<(Type, string), List<MethodInfo>> cache = new Dictionary<(Type, string), List<MethodInfo>>();

    static List<MethodInfo> RpcMethods(Type type, string name)
    {
        if (cache.TryGetValue((type, name), out var list)) return list;
        list = new List<MethodInfo>();
        var seen = new HashSet<MethodInfo>();
        for (var t = type; t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
            foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (m.Name != name) continue;
                var root = m.GetBaseDefinition();
                if (!seen.Add(root)) continue;
                if (m.IsDefined(typeof(PunRPC), true) || root.IsDefined(typeof(PunRPC), true)) list.Add(m);
            }
        cache[(type, name)] = list;
        return list;
    }

    static object[] Arguments(ParameterInfo[] ps, object[] given, PhotonMessageInfo info)
    {
        int n = given.Length;
        bool withInfo = ps.Length == n + 1 && ps[n].ParameterType == typeof(PhotonMessageInfo);
        if (ps.Length != n && !withInfo) return null;
        var args = new object[ps.Length];
        for (int i = 0; i < n; i++)
        {
            var pt = ps[i].ParameterType;
            var v = given[i];
            if (v == null) { if (pt.IsValueType) return null; continue; }
            if (pt.IsInstanceOfType(v)) { args[i] = v; continue; }
            // PUN only accepts an argument whose type already fits the parameter, or an enum given
            // as its underlying number. This stub also converts any IConvertible argument, such as
            // an int for a float parameter, so some calls that PUN would reject still reach the
            // method here.
            try
            {
                if (pt.IsEnum) args[i] = Enum.ToObject(pt, v);
                else if (v is IConvertible && typeof(IConvertible).IsAssignableFrom(pt)) args[i] = Convert.ChangeType(v, pt);
                else return null;
            }
            catch (Exception) { return null; }
        }
        if (withInfo) args[n] = info;
        return args;
    }

    public override string ToString() => string.Format("View ({3}){0} on {1} {2}", viewID, gameObject != null ? gameObject.name : "GO==null", isSceneView ? "(scene)" : string.Empty, prefix);
}
