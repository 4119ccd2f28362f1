// Stand-in for CRI File System (CriWare, CriFsBinder, CriFsUtility, CriFsBindRequest, CriFsInstallRequest): binds and installs
// fetch through the engine's web requests (UnityEngine.WWW) for URLs or read the disk for paths, and write the file where asked.
// A bound CPK is read as a zip archive (the stand-in's package format); a bound directory serves its files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine;

public static class CriWare
{
    public static string installTargetPath => Application.persistentDataPath;
}

public class CriFsBinder : IDisposable
{
    internal enum Kind { File, Cpk, Directory }
    internal class Bound { public Kind kind; public string path; public byte[] bytes; }
    static readonly Dictionary<uint, (CriFsBinder binder, Bound bound)> binds = new Dictionary<uint, (CriFsBinder, Bound)>();
    static uint lastId;
    internal readonly List<uint> ids = new List<uint>();

    internal uint Add(Bound b)
    {
        uint id = ++lastId;
        binds[id] = (this, b);
        ids.Add(id);
        return id;
    }

    public static void Unbind(uint bindId)
    {
        if (binds.TryGetValue(bindId, out var e)) { e.binder.ids.Remove(bindId); binds.Remove(bindId); }
    }

    /// <summary>Size of a bound file, or of a file inside a bound CPK or directory; -1 when unknown.</summary>
    public long GetFileSize(string path)
    {
        var data = Read(path);
        return data == null ? -1 : data.LongLength;
    }

    /// <summary>The bytes of path as seen through this binder's binds, or null.</summary>
    internal byte[] Read(string path)
    {
        foreach (var id in ids)
        {
            var b = binds[id].bound;
            switch (b.kind)
            {
                case Kind.File:
                    if (b.path == path || Path.GetFileName(b.path) == path) return b.bytes;
                    break;
                case Kind.Cpk:
                    try
                    {
                        using (var zip = new ZipArchive(new MemoryStream(b.bytes), ZipArchiveMode.Read))
                        {
                            var entry = zip.GetEntry(path.Replace('\\', '/').TrimStart('/'));
                            if (entry == null) break;
                            using (var s = entry.Open()) using (var m = new MemoryStream()) { s.CopyTo(m); return m.ToArray(); }
                        }
                    }
                    catch (InvalidDataException) { }
                    break;
                case Kind.Directory:
                    var f = Path.Combine(b.path, path);
                    if (File.Exists(f)) return File.ReadAllBytes(f);
                    break;
            }
        }
        return null;
    }

    public void Dispose() { foreach (var id in ids.ToArray()) Unbind(id); }
}

public abstract class CriFsRequest : IDisposable
{
    public string error { get; protected set; }
    public bool isDone { get { Poll(); return done; } }
    public bool isDisposed { get; private set; }
    protected bool done;
    WWW www;
    byte[] fetched;

    /// <summary>Starts reading path: a URL through the engine's web request, else the file on disk.</summary>
    protected void Fetch(string path)
    {
        if (path != null && path.IndexOf("://", StringComparison.Ordinal) > 0) { www = new WWW(path); return; }
        try { fetched = File.ReadAllBytes(path); }
        catch (Exception e) { Finish(null, e.Message); }
    }

    void Poll()
    {
        if (done) return;
        if (www != null)
        {
            if (!www.isDone) return;
            var w = www; www = null;
            if (!string.IsNullOrEmpty(w.error)) { Finish(null, w.error); return; }
            fetched = w.bytes;
        }
        if (fetched != null) { var f = fetched; fetched = null; Finish(f, null); }
    }

    void Finish(byte[] data, string err)
    {
        if (err == null) { try { err = Arrived(data); } catch (Exception e) { err = e.Message; } }
        error = err;
        done = true;
    }

    /// <summary>Handles the fetched bytes; returns an error text or null.</summary>
    protected abstract string Arrived(byte[] data);

    protected void Fail(string err) { error = err; done = true; }

    public virtual void Stop() { if (!done) { www = null; fetched = null; Fail("Stopped"); } }
    public virtual void Update() { Poll(); }

    public YieldInstruction WaitForDone(MonoBehaviour mb) => mb.StartCoroutine(CheckDone());
    IEnumerator CheckDone() { while (!isDone) yield return null; }

    public void Dispose() { Stop(); isDisposed = true; }
}

public class CriFsBindRequest : CriFsRequest
{
    public enum BindType { Cpk, Directory, File }
    public string path { get; }
    public uint bindId { get; private set; }
    public BindType type { get; }
    readonly CriFsBinder binder;

    internal CriFsBindRequest(CriFsBinder binder, string path, BindType type)
    {
        this.binder = binder; this.path = path; this.type = type;
        if (binder == null) { Fail("binder is null"); return; }
        if (type == BindType.Directory)
        {
            if (Directory.Exists(path)) bindId = binder.Add(new CriFsBinder.Bound { kind = CriFsBinder.Kind.Directory, path = path });
            else Fail("Directory not found: " + path);
            done = true;
            return;
        }
        Fetch(path);
    }

    protected override string Arrived(byte[] data)
    {
        bindId = binder.Add(new CriFsBinder.Bound { kind = type == BindType.Cpk ? CriFsBinder.Kind.Cpk : CriFsBinder.Kind.File, path = path, bytes = data });
        return null;
    }
}

public class CriFsInstallRequest : CriFsRequest
{
    public string sourcePath { get; }
    public string destinationPath { get; }
    /// <summary>
    /// Stays 0 until the whole file has been written and then jumps to 1, unlike the CRI File
    /// System request, which reports progress along the way.
    /// </summary>
    public float progress { get; private set; }

    internal CriFsInstallRequest(CriFsBinder binder, string srcPath, string dstPath)
    {
        sourcePath = srcPath; destinationPath = dstPath;
        if (binder == null) { Fetch(srcPath); return; }
        // A source found through a binder is read and written inside this constructor, so the
        // request is already done when it is returned; CRI File System runs installs in the
        // background.
        var data = binder.Read(srcPath);
        if (data == null) { Fail("File not found in the bound files: " + srcPath); return; }
        var err = Arrived(data);
        if (err != null) Fail(err); else done = true;
    }

    protected override string Arrived(byte[] data)
    {
        var dir = Path.GetDirectoryName(destinationPath);
        if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
        File.WriteAllBytes(destinationPath, data);
        progress = 1f;
        return null;
    }
}

public static class CriFsUtility
{
    public static CriFsBindRequest BindCpk(CriFsBinder binder, string srcPath) => new CriFsBindRequest(binder, srcPath, CriFsBindRequest.BindType.Cpk);
    public static CriFsBindRequest BindFile(CriFsBinder binder, string srcPath) => new CriFsBindRequest(binder, srcPath, CriFsBindRequest.BindType.File);
    public static CriFsInstallRequest Install(CriFsBinder srcBinder, string srcPath, string dstPath) => new CriFsInstallRequest(srcBinder, srcPath, dstPath);
}
