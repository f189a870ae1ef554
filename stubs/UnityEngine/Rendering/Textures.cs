// Stand-in for the Unity engine (UnityEngine): textures with real pixel buffers, render textures (blank, cleared to
// transparent black unless the host fills them) and sprites. Pixel row 0 is the bottom row, as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum RenderTextureFormat { ARGB32, Depth, ARGBHalf, Shadowmap, RGB565, ARGB4444, ARGB1555, Default, ARGB2101010, DefaultHDR, ARGBFloat = 11, RGFloat, RGHalf, RFloat, RHalf, R8 }

    public class Texture : Object
    {
        internal int w, h;
        internal Color[] pixels = new Color[0];
        public int width { get { return w; } }
        public int height { get { return h; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;

        internal void Allocate(int width, int height, Color clear)
        {
            w = Math.Max(width, 0); h = Math.Max(height, 0);
            pixels = new Color[w * h];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = clear;
        }
        // Nearest-neighbour copy of the whole source onto this texture (Graphics.Blit without a shader).
        internal void CopyScaled(Texture src)
        {
            if (src == null || src.w == 0 || src.h == 0) return;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++) pixels[y * w + x] = src.pixels[(y * src.h / h) * src.w + x * src.w / w];
        }
    }

    public class Texture2D : Texture
    {
        public TextureFormat format { get; private set; }
        public int mipmapCount { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat; mipmapCount = mipChain ? 1 + (int)Math.Log(Math.Max(Math.Max(width, height), 1), 2) : 1;
            Allocate(width, height, new Color(0, 0, 0, HasAlpha ? 0 : 1));
        }

        bool HasAlpha { get { return format != TextureFormat.RGB24 && format != TextureFormat.RGB565 && format != TextureFormat.DXT1 && format != TextureFormat.R16 && format != TextureFormat.RHalf && format != TextureFormat.RFloat; } }
        Color Store(Color c) { if (!HasAlpha) c.a = 1f; return c; }
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < w && y < h) pixels[y * w + x] = Store(color); }
        public Color[] GetPixels() { return (Color[])pixels.Clone(); }
        public void SetPixels(Color[] colors) { SetPixels(0, 0, w, h, colors); }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        public Color32[] GetPixels32()
        {
            var r = new Color32[pixels.Length];
            for (int i = 0; i < r.Length; i++) r[i] = To32(pixels[i]);
            return r;
        }
        public void SetPixels32(Color32[] colors)
        {
            for (int i = 0; i < pixels.Length && i < colors.Length; i++) pixels[i] = Store(From32(colors[i]));
        }
        /// <summary>
        /// Does nothing here because pixel writes already take effect at once. In Unity it uploads
        /// the changed pixels to the GPU, and until then rendering does not see them.
        /// </summary>
        public void Apply() { }
        /// <summary>
        /// The contents are cleared here to the same starting colour that the constructor uses.
        /// Unity documents the contents after a resize as undefined.
        /// </summary>
        public bool Resize(int width, int height) { Allocate(width, height, new Color(0, 0, 0, HasAlpha ? 0 : 1)); return true; }

        // Copies from RenderTexture.active (the screen, which is never drawn here, reads as transparent black).
        public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            RenderTexture rt = RenderTexture.active;
            int sx = (int)source.x, sy = (int)source.y;
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                {
                    int x = sx + i, y = sy + j;
                    Color c = rt != null && x >= 0 && y >= 0 && x < rt.w && y < rt.h ? rt.pixels[y * rt.w + x] : new Color(0, 0, 0, 0);
                    SetPixel(destX + i, destY + j, c);
                }
        }

        public byte[] EncodeToPNG() { return Png.Encode(w, h, GetPixels32(), HasAlpha); }
        public bool LoadImage(byte[] data) { return LoadImage(data, false); }
        /// <summary>
        /// Only PNG is read here, and any other data returns false, whereas Unity also loads JPG.
        /// markNonReadable is ignored, so the texture stays readable, unlike in Unity.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (!Png.Decode(data, out int width, out int height, out Color32[] px, out bool alpha)) return false;
            format = alpha ? TextureFormat.RGBA32 : TextureFormat.RGB24;
            Allocate(width, height, default(Color));
            SetPixels32(px);
            return true;
        }

        internal static Color32 To32(Color c) { return new Color32(B(c.r), B(c.g), B(c.b), B(c.a)); }
        internal static Color From32(Color32 c) { return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f); }
        static byte B(float f) { return (byte)Math.Round(Math.Min(Math.Max(f, 0f), 1f) * 255f); }
    }

    public struct RenderBuffer { internal RenderTexture owner; internal bool depth; }

    public class RenderTexture : Texture
    {
        static readonly List<RenderTexture> pool = new List<RenderTexture>();
        bool created, temporaryFree;
        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        public RenderBuffer colorBuffer { get { return new RenderBuffer { owner = this }; } }
        public RenderBuffer depthBuffer { get { return new RenderBuffer { owner = this, depth = true }; } }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.depth = depth; this.format = format;
            Allocate(width, height, new Color(0, 0, 0, 0));
        }
        // Host hook: what a camera "rendered" into this texture (a renderer is not rebuilt here).
        public void Fill(Color color) { for (int i = 0; i < pixels.Length; i++) pixels[i] = color; }

        public static RenderTexture GetTemporary(int width, int height) { return GetTemporary(width, height, 0, RenderTextureFormat.Default); }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default); }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            lock (pool)
            {
                RenderTexture rt = pool.Find(t => t.temporaryFree && t.w == width && t.h == height && t.depth == depthBuffer && t.format == format);
                if (rt == null) { rt = new RenderTexture(width, height, depthBuffer, format); pool.Add(rt); }
                else rt.Fill(new Color(0, 0, 0, 0));
                rt.temporaryFree = false; rt.created = true;
                return rt;
            }
        }
        /// <summary>
        /// The texture is only marked free and stays in the pool for reuse. Unity destroys
        /// temporaries that have gone unused for a few frames.
        /// </summary>
        public static void ReleaseTemporary(RenderTexture temp) { if (temp != null) temp.temporaryFree = true; }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Bounds bounds
        {
            get
            {
                var size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
                var center = new Vector3((rect.width / 2f - pivot.x) / pixelsPerUnit, (rect.height / 2f - pivot.y) / pixelsPerUnit, 0f);
                return new Bounds(center, size);
            }
        }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
        }
    }
}
