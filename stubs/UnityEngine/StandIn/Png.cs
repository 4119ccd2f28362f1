// Stand-in only: a small PNG writer and reader (8-bit gray, gray+alpha, RGB, RGBA and palette images, non-interlaced)
// and a JPEG size reader, for Texture2D. Rows are stored bottom-up as Unity does.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine.StandIn
{
    /// <summary>
    /// Encode always writes 8-bit RGBA in one IDAT chunk, with filter 0 on every row and the last
    /// row of px written first. Decode walks the chunks and joins all IDAT data, then undoes each
    /// row's filter using the previous row kept in a second buffer, and turns each color type into
    /// Color32. It returns false on a bad signature, a chunk running past the end or too little
    /// inflated data.
    /// </summary>
    internal static class Png
    {
        static readonly uint[] s_Crc = MakeCrc();
        static uint[] MakeCrc()
        {
            var t = new uint[256];
            for (uint n = 0; n < 256; n++) { uint c = n; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1; t[n] = c; }
            return t;
        }
        static uint Crc(byte[] b, int off, int len) { uint c = 0xFFFFFFFFu; for (int i = off; i < off + len; i++) c = s_Crc[(c ^ b[i]) & 0xFF] ^ (c >> 8); return c ^ 0xFFFFFFFFu; }
        static void BE(Stream s, uint v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }
        static void Chunk(Stream s, string type, byte[] data)
        {
            BE(s, (uint)data.Length);
            var buf = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++) buf[i] = (byte)type[i];
            Array.Copy(data, 0, buf, 4, data.Length);
            s.Write(buf, 0, buf.Length);
            BE(s, Crc(buf, 0, buf.Length));
        }

        internal static byte[] Encode(int w, int h, Color32[] px)
        {
            var raw = new MemoryStream();
            for (int y = h - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < w; x++) { var c = px[y * w + x]; raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a); }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);
            var o = new MemoryStream();
            o.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var ihdr = new MemoryStream(); BE(ihdr, (uint)w); BE(ihdr, (uint)h); ihdr.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
            Chunk(o, "IHDR", ihdr.ToArray());
            Chunk(o, "IDAT", z.ToArray());
            Chunk(o, "IEND", new byte[0]);
            return o.ToArray();
        }

        static int U32(byte[] b, int i) { return (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3]; }

        internal static bool Decode(byte[] d, out int w, out int h, out Color32[] px)
        {
            w = h = 0; px = null;
            if (d == null || d.Length < 33 || d[0] != 137 || d[1] != 80 || d[2] != 78 || d[3] != 71) return false;
            int depth = 0, ctype = 0, interlace = 0; byte[] pal = null, trns = null;
            var idat = new MemoryStream();
            for (int i = 8; i + 8 <= d.Length;)
            {
                int len = U32(d, i); string type = System.Text.Encoding.ASCII.GetString(d, i + 4, 4); int p = i + 8;
                if (p + len > d.Length) return false;
                if (type == "IHDR") { w = U32(d, p); h = U32(d, p + 4); depth = d[p + 8]; ctype = d[p + 9]; interlace = d[p + 12]; }
                else if (type == "PLTE") { pal = new byte[len]; Array.Copy(d, p, pal, 0, len); }
                else if (type == "tRNS") { trns = new byte[len]; Array.Copy(d, p, trns, 0, len); }
                else if (type == "IDAT") idat.Write(d, p, len);
                else if (type == "IEND") break;
                i = p + len + 4;
            }
            // Rejects bit depths other than 8 (16-bit images and 1-, 2- or 4-bit palettes) and
            // interlaced images, unlike Unity's Texture2D.LoadImage, which reads them.
            if (depth != 8 || interlace != 0 || w <= 0 || h <= 0) return false;
            int ch = ctype == 0 ? 1 : ctype == 2 ? 3 : ctype == 3 ? 1 : ctype == 4 ? 2 : ctype == 6 ? 4 : 0;
            if (ch == 0) return false;
            int stride = w * ch;
            var raw = new byte[(stride + 1) * h];
            idat.Position = 0;
            using (var zs = new ZLibStream(idat, CompressionMode.Decompress))
            {
                int got = 0, n;
                while (got < raw.Length && (n = zs.Read(raw, got, raw.Length - got)) > 0) got += n;
                if (got < raw.Length) return false;
            }
            var prev = new byte[stride]; var cur = new byte[stride];
            px = new Color32[w * h];
            for (int y = 0; y < h; y++)
            {
                int f = raw[y * (stride + 1)];
                Array.Copy(raw, y * (stride + 1) + 1, cur, 0, stride);
                for (int x = 0; x < stride; x++)
                {
                    int a = x >= ch ? cur[x - ch] : 0, b = prev[x], c = x >= ch ? prev[x - ch] : 0, v = cur[x];
                    switch (f)
                    {
                        case 1: v += a; break;
                        case 2: v += b; break;
                        case 3: v += (a + b) / 2; break;
                        case 4: { int pp = a + b - c, pa = Math.Abs(pp - a), pb = Math.Abs(pp - b), pc = Math.Abs(pp - c); v += pa <= pb && pa <= pc ? a : pb <= pc ? b : c; break; }
                    }
                    cur[x] = (byte)v;
                }
                int row = h - 1 - y;
                for (int x = 0; x < w; x++)
                {
                    int o = x * ch; Color32 col;
                    switch (ctype)
                    {
                        case 0: col = new Color32(cur[o], cur[o], cur[o], 255); break;
                        case 4: col = new Color32(cur[o], cur[o], cur[o], cur[o + 1]); break;
                        case 2: col = new Color32(cur[o], cur[o + 1], cur[o + 2], 255); break;
                        case 3:
                            {
                                int k = cur[o];
                                col = pal != null && k * 3 + 2 < pal.Length ? new Color32(pal[k * 3], pal[k * 3 + 1], pal[k * 3 + 2], trns != null && k < trns.Length ? trns[k] : (byte)255) : new Color32(0, 0, 0, 255);
                                break;
                            }
                        default: col = new Color32(cur[o], cur[o + 1], cur[o + 2], cur[o + 3]); break;
                    }
                    px[row * w + x] = col;
                }
                var t = prev; prev = cur; cur = t;
            }
            return true;
        }

        internal static bool JpegSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null || d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return false;
            int i = 2;
            while (i + 9 < d.Length)
            {
                if (d[i] != 0xFF) { i++; continue; }
                int m = d[i + 1];
                if (m == 0xD8 || m == 0x01 || (m >= 0xD0 && m <= 0xD7) || m == 0xFF) { i += m == 0xFF ? 1 : 2; continue; }
                int len = (d[i + 2] << 8) | d[i + 3];
                if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                {
                    h = (d[i + 5] << 8) | d[i + 6]; w = (d[i + 7] << 8) | d[i + 8];
                    return w > 0 && h > 0;
                }
                i += 2 + len;
            }
            return false;
        }
    }
}
