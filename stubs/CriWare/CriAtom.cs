// Stand-in for CRI ADX2 (CriAtom, CriAtomEx, CriAtomExAcb, CriAtomCueSheet, CriAtomExPlayer, CriAtomSource, CriAtomListener):
// cues play silently for their length (1 s when the cue sheet does not say) on the engine's clock; a looping cue plays until
// stopped. Cue sheets are recorded by name; their ACB files are not read.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class CriAtomEx
{
    public const float DefaultCueLength = 1f;

    public struct CueInfo
    {
        public int id;
        public string name;
        public long length;
        public string userData;
        public CueInfo(int id, string name, long lengthMs) { this.id = id; this.name = name; length = lengthMs; userData = ""; }
    }

    public struct GameVariableInfo
    {
        public string name;
        public uint id;
        public float gameValue;
        public GameVariableInfo(string name, uint id, float value) { this.name = name; this.id = id; gameValue = value; }
    }

    static readonly List<GameVariableInfo> gameVariables = new List<GameVariableInfo>();
    public static string acfPath { get; private set; }

    public static int GetNumGameVariables() => gameVariables.Count;
    public static bool GetGameVariableInfo(ushort index, out GameVariableInfo info)
    {
        info = index < gameVariables.Count ? gameVariables[index] : default(GameVariableInfo);
        return index < gameVariables.Count;
    }
    public static void SetGameVariable(string name, float value)
    {
        int i = gameVariables.FindIndex(v => v.name == name);
        if (i < 0) gameVariables.Add(new GameVariableInfo(name, (uint)gameVariables.Count, value));
        else gameVariables[i] = new GameVariableInfo(name, gameVariables[i].id, value);
    }
    /// <summary>
    /// This stub only records the path, while the real RegisterAcf loads the ACF data into the
    /// library, so no ACF settings take effect here.
    /// </summary>
    public static void RegisterAcf(CriFsBinder binder, string path) { acfPath = path; }
    public static void UnregisterAcf() { acfPath = null; }
}

/// <summary>A cue sheet's cues: none are known unless the sheet was given them (ACB files are not read).</summary>
public class CriAtomExAcb : IDisposable
{
    internal readonly List<CriAtomEx.CueInfo> cues = new List<CriAtomEx.CueInfo>();
    public CriAtomEx.CueInfo[] GetCueInfoList() => cues.ToArray();
    public bool GetCueInfo(string cueName, out CriAtomEx.CueInfo info)
    {
        int i = cues.FindIndex(c => c.name == cueName);
        info = i >= 0 ? cues[i] : default(CriAtomEx.CueInfo);
        return i >= 0;
    }
    internal float LengthOf(string cueName) => GetCueInfo(cueName, out var i) && i.length > 0 ? i.length / 1000f : CriAtomEx.DefaultCueLength;
    /// <summary>
    /// Empty in this stub, whereas the real Dispose releases the loaded ACB.
    /// </summary>
    public void Dispose() { }
}

public class CriAtomCueSheet
{
    public string name = "";
    public string acbFile = "";
    public string awbFile = "";
    public CriAtomExAcb acb;
}

public class CriAtom : MonoBehaviour
{
    static readonly Dictionary<string, CriAtomCueSheet> sheets = new Dictionary<string, CriAtomCueSheet>();
    static CriAtom() { UnityEngine.StandIn.EngineLoop.OnReset += () => sheets.Clear(); }

    public static CriAtomCueSheet AddCueSheet(string name, string acbFile, string awbFile, CriFsBinder binder = null, bool loadAwbOnMemory = false)
    {
        var sheet = new CriAtomCueSheet { name = name ?? "", acbFile = acbFile, awbFile = awbFile, acb = new CriAtomExAcb() };
        sheets[sheet.name] = sheet;
        return sheet;
    }
    public static void RemoveCueSheet(string name) { if (name != null) sheets.Remove(name); }
    public static CriAtomCueSheet GetCueSheet(string name) => name != null && sheets.TryGetValue(name, out var s) ? s : null;
    /// <summary>The cue sheet's ACB; a sheet not added (the scenes' CriAtom declared them) is added blank.</summary>
    public static CriAtomExAcb GetAcb(string cueSheetName) => (GetCueSheet(cueSheetName) ?? AddCueSheet(cueSheetName, "", "")).acb;
}

public class CriAtomEx3dListener : IDisposable { public void Dispose() { } }

public class CriAtomListener : MonoBehaviour
{
    public static CriAtomEx3dListener sharedNativeListener { get; } = new CriAtomEx3dListener();
}

public struct CriAtomExPlayback
{
    readonly CriAtomExPlayer player;
    public readonly uint id;
    internal CriAtomExPlayback(CriAtomExPlayer player, uint id) { this.player = player; this.id = id; }
}

/// <summary>Plays one cue at a time silently: Playing for the cue's length on the engine's unscaled clock, then PlayEnd.</summary>
public class CriAtomExPlayer : IDisposable
{
    public enum Status { Stop, Prep, Playing, PlayEnd, Error }
    static uint lastId;
    internal uint playbackId;
    CriAtomExAcb acb;
    string cueName;
    float startedAt, pausedAt, length;
    bool paused;
    Status state = Status.Stop;
    public bool loop;
    public float volume = 1f;
    public int fadeInTimeMs, fadeOutTimeMs, fadeInStartOffsetMs;
    public bool hasFader { get; private set; }
    public long startTimeMs;

    public void SetCue(CriAtomExAcb acb, string name) { this.acb = acb; cueName = name; }
    /// <summary>
    /// The listener is ignored here, unlike the real player, which positions 3D sound relative to
    /// it.
    /// </summary>
    public void Set3dListener(CriAtomEx3dListener listener) { }
    public void AttachFader() => hasFader = true;
    public void SetFadeInStartOffset(int ms) => fadeInStartOffsetMs = ms;
    public void SetFadeInTime(int ms) => fadeInTimeMs = ms;
    public void SetFadeOutTime(int ms) => fadeOutTimeMs = ms;
    /// <summary>
    /// Does nothing here, whereas the real Update applies the player's current parameters to the
    /// given playback.
    /// </summary>
    public void Update(CriAtomExPlayback playback) { }

    public CriAtomExPlayback Start()
    {
        length = Math.Max(0f, (acb != null ? acb.LengthOf(cueName) : CriAtomEx.DefaultCueLength) - startTimeMs / 1000f);
        startedAt = Time.unscaledTime;
        state = Status.Playing; paused = false;
        playbackId = ++lastId;
        return new CriAtomExPlayback(this, playbackId);
    }
    public void Stop() { state = Status.Stop; paused = false; }
    public void Pause(bool sw)
    {
        if (sw == paused) return;
        if (sw) pausedAt = Time.unscaledTime; else startedAt += Time.unscaledTime - pausedAt;
        paused = sw;
    }

    public Status GetStatus()
    {
        if (state == Status.Playing && !loop && (paused ? pausedAt : Time.unscaledTime) - startedAt >= length) state = Status.PlayEnd;
        return state;
    }

    public void Dispose() => Stop();
}

public class CriAtomSource : MonoBehaviour
{
    public enum Status { Stop, Prep, Playing, PlayEnd, Error }
    public string cueSheet = "";
    public string cueName = "";
    public bool playOnStart;
    public bool loop;
    public float volume = 1f;
    public bool use3dPositioning = true;
    public bool androidUseLowLatencyVoicePool;
    public int startTime;
    public CriAtomExPlayer player { get; } = new CriAtomExPlayer();

    public Status status => (Status)(int)player.GetStatus();

    void Start() { if (playOnStart) Play(); }

    public CriAtomExPlayback Play() => Play(cueName);
    public CriAtomExPlayback Play(string cueName)
    {
        player.SetCue(CriAtom.GetAcb(cueSheet), cueName);
        player.loop = loop; player.volume = volume; player.startTimeMs = startTime;
        return player.Start();
    }
    public void Pause(bool sw) => player.Pause(sw);
    void OnDestroy() => player.Stop();
}
