// Stand-in for the Unity engine (UnityEngine.WWW, WWWForm): not the engine; real HTTP through HttpClient (StandIn/Http),
// sent at once and completed on the frame thread during a later frame. An HTTP error status sets error
// ("500 Internal Server Error") and keeps the body; responseHeaders have upper-case names and a STATUS line, as Unity's.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly string m_Url;
        volatile bool m_Done;
        byte[] m_Bytes = new byte[0];
        string m_Error;
        Dictionary<string, string> m_Headers = new Dictionary<string, string>();
        Texture2D m_Texture;
        AssetBundle m_Bundle;

        public WWW(string url) : this(url, (byte[])null, (Dictionary<string, string>)null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            m_Url = url;
            Http.Send(url, postData == null ? "GET" : "POST", postData, headers, Complete);
        }
        void Complete(Http.Result r)
        {
            m_Bytes = r.Body ?? new byte[0];
            m_Error = r.Error;
            var h = new Dictionary<string, string>();
            if (r.StatusLine != null) h["STATUS"] = r.StatusLine;
            foreach (var p in r.Headers) h[p.Key.ToUpperInvariant()] = p.Value;
            m_Headers = h;
            m_Done = true;
        }

        public override bool keepWaiting { get { return !m_Done; } }
        public string url { get { return m_Url; } }
        public bool isDone { get { return m_Done; } }
        /// <summary>
        /// Progress jumps straight from 0 to 1 here with nothing in between, whereas Unity reports
        /// the share downloaded so far.
        /// </summary>
        public float progress { get { return m_Done ? 1f : 0f; } }
        public string error { get { return m_Error; } }
        public byte[] bytes { get { return m_Bytes; } }
        public string text { get { return m_Done ? Encoding.UTF8.GetString(m_Bytes) : ""; } }
        public Dictionary<string, string> responseHeaders { get { return m_Headers; } }
        public Texture2D texture
        {
            get
            {
                if (m_Texture == null) { m_Texture = new Texture2D(2, 2); m_Texture.name = m_Url; if (m_Done) m_Texture.LoadImage(m_Bytes); }
                return m_Texture;
            }
        }
        /// <summary>
        /// This stub hands back the same readable texture that texture gives, while Unity builds a
        /// separate texture whose pixels cannot be read back.
        /// </summary>
        public Texture2D textureNonReadable { get { return texture; } }
        public AssetBundle assetBundle
        {
            get
            {
                if (m_Bundle == null && m_Done && m_Error == null) m_Bundle = AssetBundle.FromBytes(Path.GetFileName(new Uri(m_Url, UriKind.RelativeOrAbsolute).IsAbsoluteUri ? new Uri(m_Url).AbsolutePath : m_Url), m_Bytes);
                return m_Bundle;
            }
        }
        /// <summary>
        /// Dispose does nothing in this stub, while in Unity it releases the request and its
        /// resources.
        /// </summary>
        public void Dispose() { }

        public static string EscapeURL(string s) { return EscapeURL(s, Encoding.UTF8); }
        /// <summary>
        /// The encoding argument is ignored in this stub and the string is escaped as UTF-8, while
        /// Unity escapes it with the given encoding.
        /// </summary>
        public static string EscapeURL(string s, Encoding e) { return s == null ? null : Uri.EscapeDataString(s).Replace("%20", "+"); }
    }

    public class WWWForm
    {
        readonly List<KeyValuePair<string, byte[]>> m_Fields = new List<KeyValuePair<string, byte[]>>();
        readonly List<string> m_FileNames = new List<string>(), m_Types = new List<string>();
        bool m_Multipart;
        readonly string m_Boundary = "standin" + Guid.NewGuid().ToString("N").Substring(0, 16);

        public void AddField(string fieldName, string value) { AddField(fieldName, value, Encoding.UTF8); }
        public void AddField(string fieldName, string value, Encoding e) { Add(fieldName, e.GetBytes(value ?? ""), null, null); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            m_Multipart = true;
            Add(fieldName, contents ?? new byte[0], fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream");
        }
        void Add(string n, byte[] v, string file, string type) { m_Fields.Add(new KeyValuePair<string, byte[]>(n, v)); m_FileNames.Add(file); m_Types.Add(type); }

        public Dictionary<string, string> headers
        {
            get
            {
                return new Dictionary<string, string> { { "Content-Type", m_Multipart ? "multipart/form-data; boundary=\"" + m_Boundary + "\"" : "application/x-www-form-urlencoded" } };
            }
        }
        public byte[] data
        {
            get
            {
                if (!m_Multipart)
                    return Encoding.UTF8.GetBytes(string.Join("&", m_Fields.Select(f => WWW.EscapeURL(f.Key) + "=" + WWW.EscapeURL(Encoding.UTF8.GetString(f.Value)))));
                var o = new MemoryStream();
                Action<string> w = s => { var b = Encoding.UTF8.GetBytes(s); o.Write(b, 0, b.Length); };
                for (int i = 0; i < m_Fields.Count; i++)
                {
                    w("--" + m_Boundary + "\r\n");
                    if (m_FileNames[i] != null)
                        w("Content-Disposition: form-data; name=\"" + m_Fields[i].Key + "\"; filename=\"" + m_FileNames[i] + "\"\r\nContent-Type: " + m_Types[i] + "\r\n\r\n");
                    else
                        w("Content-Disposition: form-data; name=\"" + m_Fields[i].Key + "\"\r\nContent-Type: text/plain; charset=\"utf-8\"\r\n\r\n");
                    o.Write(m_Fields[i].Value, 0, m_Fields[i].Value.Length);
                    w("\r\n");
                }
                w("--" + m_Boundary + "--\r\n");
                return o.ToArray();
            }
        }
    }
}
