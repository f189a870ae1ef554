// Stand-in for the Unity engine's image codec behind Texture2D.EncodeToPNG/LoadImage: a small PNG writer (RGB8/RGBA8)
// and reader (8-bit grey, grey+alpha, RGB, RGBA; palette and grey also at 1, 2 and 4 bits; not interlaced). Buffers are bottom row first.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    internal static class Png
    {
        static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        static uint[] crcTable;

        internal static byte[] Encode(int w, int h, Color32[] px, bool alpha)
        {
            int bpp = alpha ? 4 : 3;
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                var row = new byte[1 + w * bpp];
                for (int r = 0; r < h; r++)
                {
                    int y = h - 1 - r;
                    for (int x = 0; x < w; x++)
                    {
                        Color32 c = px[y * w + x];
                        int o = 1 + x * bpp;
                        row[o] = c.r; row[o + 1] = c.g; row[o + 2] = c.b;
                        if (alpha) row[o + 3] = c.a;
                    }
                    z.Write(row, 0, row.Length);
                }
            }
            var ms = new MemoryStream();
            ms.Write(Signature, 0, 8);
            var ihdr = new byte[13];
            BigEndian(ihdr, 0, (uint)w); BigEndian(ihdr, 4, (uint)h);
            ihdr[8] = 8; ihdr[9] = (byte)(alpha ? 6 : 2);
            Chunk(ms, "IHDR", ihdr);
            Chunk(ms, "IDAT", raw.ToArray());
            Chunk(ms, "IEND", new byte[0]);
            return ms.ToArray();
        }

        internal static bool Decode(byte[] data, out int w, out int h, out Color32[] px, out bool alpha)
        {
            w = h = 0; px = null; alpha = false;
            if (data == null || data.Length < 8) return false;
            for (int i = 0; i < 8; i++) if (data[i] != Signature[i]) return false;
            int depth = 0, type = 0, interlace = 0;
            byte[] palette = null, trns = null;
            var idat = new MemoryStream();
            int p = 8;
            while (p + 8 <= data.Length)
            {
                int len = (int)ReadBE(data, p);
                string name = Encoding.ASCII.GetString(data, p + 4, 4);
                if (len < 0 || p + 12 + len > data.Length) return false;
                int d = p + 8;
                if (name == "IHDR") { w = (int)ReadBE(data, d); h = (int)ReadBE(data, d + 4); depth = data[d + 8]; type = data[d + 9]; interlace = data[d + 12]; }
                else if (name == "PLTE") { palette = new byte[len]; Array.Copy(data, d, palette, 0, len); }
                else if (name == "tRNS") { trns = new byte[len]; Array.Copy(data, d, trns, 0, len); }
                else if (name == "IDAT") idat.Write(data, d, len);
                else if (name == "IEND") break;
                p += 12 + len;
            }
            int channels = type == 0 ? 1 : type == 2 ? 3 : type == 3 ? 1 : type == 4 ? 2 : type == 6 ? 4 : 0;
            bool packed = (type == 0 || type == 3) && (depth == 1 || depth == 2 || depth == 4);
            if (w <= 0 || h <= 0 || (depth != 8 && !packed) || channels == 0 || interlace != 0 || (type == 3 && palette == null)) return false;
            int stride = packed ? (w * depth + 7) / 8 : w * channels;
            var img = new byte[h * stride];
            try
            {
                idat.Position = 0;
                using (var z = new ZLibStream(idat, CompressionMode.Decompress))
                {
                    var prev = new byte[stride];
                    var cur = new byte[stride];
                    for (int r = 0; r < h; r++)
                    {
                        int filter = z.ReadByte();
                        if (filter < 0 || !ReadFully(z, cur)) return false;
                        Unfilter(filter, cur, prev, channels);
                        Array.Copy(cur, 0, img, r * stride, stride);
                        var t = prev; prev = cur; cur = t;
                    }
                }
            }
            catch (InvalidDataException) { return false; }
            alpha = type == 4 || type == 6 || trns != null;
            px = new Color32[w * h];
            for (int r = 0; r < h; r++)
                for (int x = 0; x < w; x++)
                {
                    int o = r * stride + x * channels, bit = x * depth;
                    // First sample of the pixel, unpacked from 1, 2 or 4 bits when the image is packed.
                    int s0 = packed ? (img[r * stride + bit / 8] >> (8 - depth - bit % 8)) & ((1 << depth) - 1) : img[o];
                    if (packed && type == 0) s0 = s0 * 255 / ((1 << depth) - 1);
                    byte cr, cg, cb, ca = 255;
                    switch (type)
                    {
                        case 0: cr = cg = cb = (byte)s0; break;
                        case 4: cr = cg = cb = img[o]; ca = img[o + 1]; break;
                        case 3:
                            int i = s0;
                            if (3 * i + 2 >= palette.Length) return false;
                            cr = palette[3 * i]; cg = palette[3 * i + 1]; cb = palette[3 * i + 2];
                            if (trns != null && i < trns.Length) ca = trns[i];
                            break;
                        default: cr = img[o]; cg = img[o + 1]; cb = img[o + 2]; if (type == 6) ca = img[o + 3]; break;
                    }
                    px[(h - 1 - r) * w + x] = new Color32(cr, cg, cb, ca);
                }
            return true;
        }

        static void Unfilter(int filter, byte[] cur, byte[] prev, int bpp)
        {
            for (int i = 0; i < cur.Length; i++)
            {
                int a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
                int add = filter == 1 ? a : filter == 2 ? b : filter == 3 ? (a + b) / 2 : filter == 4 ? Paeth(a, b, c) : 0;
                cur[i] = (byte)(cur[i] + add);
            }
        }
        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }
        static bool ReadFully(Stream s, byte[] buf)
        {
            int n = 0;
            while (n < buf.Length) { int k = s.Read(buf, n, buf.Length - n); if (k <= 0) return false; n += k; }
            return true;
        }
        static void Chunk(Stream s, string name, byte[] body)
        {
            var head = new byte[8];
            BigEndian(head, 0, (uint)body.Length);
            Encoding.ASCII.GetBytes(name, 0, 4, head, 4);
            s.Write(head, 0, 8);
            s.Write(body, 0, body.Length);
            uint crc = Crc(Crc(0xFFFFFFFFu, head, 4, 4), body, 0, body.Length) ^ 0xFFFFFFFFu;
            var tail = new byte[4];
            BigEndian(tail, 0, crc);
            s.Write(tail, 0, 4);
        }
        static uint Crc(uint crc, byte[] b, int off, int len)
        {
            if (crcTable == null)
            {
                var t = new uint[256];
                for (uint n = 0; n < 256; n++) { uint c = n; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1; t[n] = c; }
                crcTable = t;
            }
            for (int i = off; i < off + len; i++) crc = crcTable[(crc ^ b[i]) & 0xFF] ^ (crc >> 8);
            return crc;
        }
        static void BigEndian(byte[] b, int o, uint v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }
        static uint ReadBE(byte[] b, int o) { return (uint)(b[o] << 24 | b[o + 1] << 16 | b[o + 2] << 8 | b[o + 3]); }
    }
}
