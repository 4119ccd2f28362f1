// Replacement for Easy Save 2 (ES2): written from the program's calls; keeps each file as JSON (Newtonsoft.Json) under
// UnityEngine.Application.persistentDataPath (absolute paths as given), one value per tag ("file.txt?tag=name").
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class ES2
{
    const string NoTag = "";

    static void Split(string identifier, out string path, out string tag)
    {
        path = identifier;
        tag = NoTag;
        int q = identifier.IndexOf('?');
        if (q >= 0)
        {
            path = identifier.Substring(0, q);
            foreach (var part in identifier.Substring(q + 1).Split('&'))
                if (part.StartsWith("tag=")) tag = part.Substring(4);
        }
        if (!Path.IsPathRooted(path)) path = Path.Combine(UnityEngine.Application.persistentDataPath, path);
    }

    static JObject Read(string path)
    {
        if (!File.Exists(path)) return null;
        try { return JObject.Parse(File.ReadAllText(path)); }
        catch (JsonException) { return null; }
    }

    public static void Save<T>(T data, string identifier)
    {
        string path, tag;
        Split(identifier, out path, out tag);
        var file = (tag == NoTag ? null : Read(path)) ?? new JObject();
        file[tag] = data == null ? JValue.CreateNull() : JToken.FromObject(data);
        var dir = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
        File.WriteAllText(path, file.ToString(Formatting.None));
    }

    public static T Load<T>(string identifier)
    {
        string path, tag;
        Split(identifier, out path, out tag);
        var file = Read(path);
        JToken value;
        if (file == null || !file.TryGetValue(tag, out value))
            throw new IOException("ES2: no data at " + identifier);
        return value.ToObject<T>();
    }
}
