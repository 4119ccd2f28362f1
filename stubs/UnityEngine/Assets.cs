// Stand-in for the Unity engine (asset classes: Texture, Texture2D, Sprite, TextAsset, AudioClip, Material, Shader, Font,
// Mesh): not the engine; blank placeholders that hold what is set on them. Texture2D keeps real pixels: LoadImage reads
// PNG (and a JPEG's size), EncodeToPNG writes a real PNG.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGBAHalf = 17, RFloat = 18, RGBAFloat = 20, PVRTC_RGB2 = 30, PVRTC_RGBA2 = 31, PVRTC_RGB4 = 32, PVRTC_RGBA4 = 33, ETC_RGB4 = 34, ETC2_RGBA8 = 47, ASTC_RGBA_4x4 = 54 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum SpriteMeshType { FullRect = 0, Tight = 1 }
    public enum SpritePackingMode { Tight = 0, Rectangle = 1 }
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }

    public class Texture : Object
    {
        internal int m_Width = 64, m_Height = 64;
        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public IntPtr GetNativeTexturePtr() { return IntPtr.Zero; }
    }

    public sealed class Texture2D : Texture
    {
        Color32[] m_Pixels;
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) { m_Width = Math.Max(1, width); m_Height = Math.Max(1, height); this.format = format; m_Pixels = new Color32[m_Width * m_Height]; }

        static Texture2D s_White, s_Black;
        public static Texture2D whiteTexture { get { return s_White ?? (s_White = Solid(Color.white, "UnityWhite")); } }
        static Texture2D Solid(Color c, string name) { var t = new Texture2D(4, 4); t.name = name; t.SetPixels(Fill(16, c)); return t; }
        static Color[] Fill(int n, Color c) { var a = new Color[n]; for (int i = 0; i < n; i++) a[i] = c; return a; }

        internal override Object CloneObject() { var t = (Texture2D)base.CloneObject(); t.m_Pixels = (Color32[])m_Pixels.Clone(); return t; }
        public override int width { get { return m_Width; } set { } }
        public override int height { get { return m_Height; } set { } }
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < m_Width && y < m_Height) m_Pixels[y * m_Width + x] = c; }
        public Color[] GetPixels() { var r = new Color[m_Pixels.Length]; for (int i = 0; i < r.Length; i++) r[i] = m_Pixels[i]; return r; }
        /// <summary>
        /// Unity reports an error when the array is shorter than the texture; here only the overlap
        /// is copied.
        /// </summary>
        public void SetPixels(Color[] colors) { for (int i = 0; i < m_Pixels.Length && i < colors.Length; i++) m_Pixels[i] = colors[i]; }
        public void SetPixels(int x, int y, int w, int h, Color[] colors)
        {
            for (int j = 0; j < h; j++) for (int i = 0; i < w; i++) SetPixel(x + i, y + j, colors[j * w + i]);
        }
        /// <summary>
        /// In Unity these upload pixels to the GPU, and makeNoLongerReadable stops later reads;
        /// here they do nothing and the pixels stay readable.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public bool Resize(int w, int h) { m_Width = Math.Max(1, w); m_Height = Math.Max(1, h); m_Pixels = new Color32[m_Width * m_Height]; return true; }
        /// <summary>
        /// Unity decodes by the texture's format and throws when the data is too short; this always
        /// reads four bytes a pixel as RGBA and leaves the rest unchanged.
        /// </summary>
        public void LoadRawTextureData(byte[] data) { for (int i = 0; i < m_Pixels.Length && i * 4 + 3 < data.Length; i++) m_Pixels[i] = new Color32(data[i * 4], data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3]); }

        // Reads a PNG (pixels) or a JPEG (size only); false for other data, as Unity does.
        public bool LoadImage(byte[] data) { return LoadImage(data, false); }
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            int w, h; Color32[] px;
            if (!StandIn.Png.Decode(data, out w, out h, out px))
            {
                if (!StandIn.Png.JpegSize(data, out w, out h)) { Resize(8, 8); SetPixels(Fill(64, Color.red)); return false; }
                // The pixels are flat mid grey, where Unity decodes the JPEG's image.
                px = new Color32[w * h];
                for (int i = 0; i < px.Length; i++) px[i] = new Color32(128, 128, 128, 255);
            }
            m_Width = w; m_Height = h; m_Pixels = px;
            return true;
        }
        public byte[] EncodeToPNG() { return StandIn.Png.Encode(m_Width, m_Height, m_Pixels); }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }
        /// <summary>
        /// Unity centres the bounds by the pivot; here the centre is always zero, which matches
        /// Unity only for a centred pivot.
        /// </summary>
        public Bounds bounds { get { return new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f)); } }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            if (texture == null) return null;
            // pivot is given normalized; Sprite.pivot is in pixels, as Unity reports it
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, border = border, name = texture.name };
        }
        internal static Sprite Blank(string name)
        {
            var t = new Texture2D(64, 64) { name = name };
            var s = Create(t, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
            s.name = name;
            return s;
        }
    }

    public class TextAsset : Object
    {
        byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes ?? new byte[0]; }
        public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }
        public override string ToString() { return text; }
    }

    public enum AudioDataLoadState { Unloaded = 0, Loading = 1, Loaded = 2, Failed = 3 }
    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, IT = 10, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21, XMA = 22, VAG = 23, AUDIOQUEUE = 24 }
    public sealed class AudioClip : Object
    {
        float m_Length = 1f;
        public int channels { get; private set; } = 2;
        public int frequency { get; private set; } = 44100;
        // Stand-in only: a blank clip of the given length in seconds.
        public static AudioClip Blank(string name, float seconds) { return new AudioClip { name = name, m_Length = seconds }; }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        public static Shader Find(string name)
        {
            Shader s;
            // Unity returns null for a shader name it does not know; this makes and caches one for
            // any name.
            if (!s_Shaders.TryGetValue(name, out s)) s_Shaders[name] = s = new Shader { name = name };
            return s;
        }
        internal static string NameOf(int id) { foreach (var p in s_Ids) if (p.Value == id) return p.Key; return "#" + id; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> m_Props = new Dictionary<string, object>();
        readonly HashSet<string> m_Keywords = new HashSet<string>();
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source) { shader = source.shader; name = source.name; foreach (var p in source.m_Props) m_Props[p.Key] = p.Value; m_Keywords.UnionWith(source.m_Keywords); renderQueue = source.renderQueue; }
        internal override Object CloneObject() { return new Material(this); }
        T Get<T>(string n, T d) { object v; return m_Props.TryGetValue(n, out v) && v is T ? (T)v : d; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public int renderQueue { get; set; } = 2000;
        /// <summary>
        /// Unity answers from the shader's properties; here _Color and _MainTex always count as
        /// present.
        /// </summary>
        public bool HasProperty(string n) { return m_Props.ContainsKey(n) || n == "_Color" || n == "_MainTex"; }
        public void SetFloat(string n, float v) { m_Props[n] = v; }
        public void SetColor(string n, Color v) { m_Props[n] = v; }
        public Color GetColor(string n) { return Get(n, Color.white); }
        public void SetTexture(string n, Texture v) { m_Props[n] = v; }
        public Texture GetTexture(string n) { return Get<Texture>(n, null); }
        public void SetTextureOffset(string n, Vector2 v) { m_Props[n + "_ST_offset"] = v; }
        public Vector2 GetTextureOffset(string n) { return Get(n + "_ST_offset", Vector2.zero); }
    }

    public sealed class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public Material material { get; set; }
        public static event Action<Font> textureRebuilt;
    }

    public sealed class Mesh : Object
    {
        /// <summary>
        /// Unity copies these arrays on get and set; here the same array is stored and given back,
        /// so editing it in place changes the mesh.
        /// </summary>
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Color32[] colors32 { get; set; } = new Color32[0];
        public int[] triangles { get; set; } = new int[0];
        public Bounds bounds { get; set; }
        public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0]; colors32 = new Color32[0]; triangles = new int[0]; }
    }
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }
}
