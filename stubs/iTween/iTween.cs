// Replacement for iTween (global namespace): written from the program's calls (MoveTo with a Hash of arguments, Stop);
// the moves run on the DOTween replacement, on the engine's frames.
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class iTween
{

    public enum LoopType { none, loop, pingPong }

    const string Id = "iTween";

    public static Hashtable Hash(params object[] args)
    {
        var h = new Hashtable(args.Length / 2);
        if (args.Length % 2 != 0) { Debug.LogError("Tween Error: Hash requires an even number of arguments!"); return null; }
        for (int i = 0; i < args.Length - 1; i += 2) h.Add(args[i], args[i + 1]);
        return h;
    }

    /// <summary>Moves the object to "position" (a Vector3 or Transform) or to "x"/"y"/"z" over "time" (or at "speed"),
    /// after "delay", with "easetype" (easeOutExpo unless given), "looptype", "islocal", then "oncomplete".</summary>
    public static void MoveTo(GameObject target, Hashtable args)
    {
        if (target == null || args == null) return;
        var t = target.transform;
        bool local = Get(args, "islocal", false);
        var from = local ? t.localPosition : t.position;
        var to = from;
        if (args.Contains("position"))
        {
            var p = args["position"];
            to = p is Transform ? (local ? ((Transform)p).localPosition : ((Transform)p).position) : (Vector3)p;
        }
        if (args.Contains("x")) to.x = Get(args, "x", 0f);
        if (args.Contains("y")) to.y = Get(args, "y", 0f);
        if (args.Contains("z")) to.z = Get(args, "z", 0f);

        Tweener tw = local ? t.DOLocalMove(to, 1f) : t.DOMove(to, 1f);
        if (args.Contains("speed")) tw.duration = (to - from).magnitude / Math.Max(0.0001f, Get(args, "speed", 1f));
        else tw.duration = Get(args, "time", 1f);
        Setup(tw, target, args);
    }

    static void Setup(Tweener tw, GameObject target, Hashtable args)
    {
        tw.SetId(Id).SetTarget(target.transform).SetDelay(Get(args, "delay", 0f)).SetEase(ToEase(args["easetype"]));
        var loop = args["looptype"];
        var lt = loop is LoopType ? (LoopType)loop : loop is string ? (LoopType)Enum.Parse(typeof(LoopType), (string)loop, true) : LoopType.none;
        if (lt == LoopType.loop) tw.SetLoops(-1, DG.Tweening.LoopType.Restart);
        else if (lt == LoopType.pingPong) tw.SetLoops(-1, DG.Tweening.LoopType.Yoyo);
        if (Get(args, "ignoretimescale", false)) tw.SetUpdate(true);
        // Only "oncomplete" is handled here; "onstart" and "onupdate", which iTween calls, are
        // ignored in this stub.
        var onComplete = args["oncomplete"] as string;
        if (onComplete != null)
        {
            var receiver = args["oncompletetarget"] as GameObject ?? target;
            var param = args["oncompleteparams"];
            tw.OnComplete(() => { if (receiver != null) receiver.SendMessage(onComplete, param, SendMessageOptions.DontRequireReceiver); });
        }
    }

    static Ease ToEase(object value)
    {
        if (value == null) return Ease.OutExpo;
        var name = value.ToString();
        // iTween draws "spring" and "punch" with its own curves; this stub swaps in DOTween's
        // OutElastic for both.
        if (name == "spring" || name == "punch") return Ease.OutElastic;
        if (name.StartsWith("ease", StringComparison.OrdinalIgnoreCase)) name = name.Substring(4);
        Ease e;
        return Enum.TryParse(name, true, out e) ? e : Ease.OutExpo;
    }

    static T Get<T>(Hashtable args, string key, T fallback)
    {
        var v = args[key];
        if (v == null) return fallback;
        return (T)Convert.ChangeType(v, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
    }
}
