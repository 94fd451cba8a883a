// Stand-in for the engine's textures, sprites, materials and shaders: they keep their sizes and values and
// draw nothing; a texture loaded from PNG, JPEG or GIF bytes takes the size written in the image's header.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RFloat = 18, RGBAFloat = 20 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, RGB565 = 4, ARGBFloat = 11, RFloat = 14, BGRA32 = 20 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        /// <summary>
        /// Always zero here. Unity gives the graphics API's handle for the texture.
        /// </summary>
        public IntPtr GetNativeTexturePtr() => IntPtr.Zero;
    }

    public class Texture2D : Texture
    {
        Color32[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { Reinitialize(width, height, textureFormat, mipChain); }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain) { }
        Texture2D() : this(2, 2) { }

        public TextureFormat format { get; private set; }

        static Texture2D Filled(Color c)
        {
            var t = new Texture2D(4, 4);
            t.SetPixels(Repeat(c, 16));
            return t;
        }

        static Color[] Repeat(Color c, int n)
        {
            var a = new Color[n];
            for (int i = 0; i < n; i++) a[i] = c;
            return a;
        }

        public bool Reinitialize(int w, int h) => Reinitialize(w, h, format, false);

        public bool Reinitialize(int w, int h, TextureFormat textureFormat, bool mipChain)
        {
            width = Math.Max(0, w);
            height = Math.Max(0, h);
            format = textureFormat;
            pixels = new Color32[width * height];
            return true;
        }

        public bool Resize(int w, int h) => Reinitialize(w, h);
        public bool Resize(int w, int h, TextureFormat textureFormat, bool hasMipMap) => Reinitialize(w, h, textureFormat, hasMipMap);

        /// <summary>
        /// Coordinates outside the texture give clear here. Unity clamps or repeats them according
        /// to the wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => In(x, y) ? (Color)pixels[y * width + x] : Color.clear;
        public void SetPixel(int x, int y, Color color) { if (In(x, y)) pixels[y * width + x] = color; }
        bool In(int x, int y) => x >= 0 && y >= 0 && x < width && y < height;

        public Color[] GetPixels()
        {
            var a = new Color[pixels.Length];
            for (int i = 0; i < a.Length; i++) a[i] = pixels[i];
            return a;
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var a = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) a[j * blockWidth + i] = GetPixel(x + i, y + j);
            return a;
        }

        public Color32[] GetPixels32() => (Color32[])pixels.Clone();

        public void SetPixels(Color[] colors)
        {
            for (int i = 0; i < Math.Min(colors.Length, pixels.Length); i++) pixels[i] = colors[i];
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }

        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        // Reads the pixels of the active render target: the stand-in renders nothing, so they stay blank.
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }

        public void LoadRawTextureData(byte[] data)
        {
            // Always reads four bytes per pixel as RGBA, whatever the format, and leaves pixels
            // the data is too short for unchanged. Unity reads by the texture's format.
            for (int i = 0; i < pixels.Length && i * 4 + 3 < data.Length; i++) pixels[i] = new Color32(data[i * 4], data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3]);
        }

        public void LoadRawTextureData(IntPtr data, int size) { }

        public void LoadRawTextureData<T>(Unity.Collections.NativeArray<T> data) where T : struct
        {
            var bytes = new byte[data.Length * System.Runtime.InteropServices.Marshal.SizeOf<T>()];
            Buffer.BlockCopy(data.ToArray(), 0, bytes, 0, bytes.Length);
            LoadRawTextureData(bytes);
        }

        // Takes the size written in a PNG, JPEG or GIF header; other bytes leave the texture as it is.
        public bool LoadImage(byte[] data) => LoadImage(data, false);

        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (!ImageSize.TryRead(data, out int w, out int h))
            {
                // Like Unity, this leaves an 8 by 8 texture on failure, but blank rather than
                // Unity's question-mark image.
                Reinitialize(8, 8);
                return false;
            }
            // Only the size is read: the pixels stay blank and the format is RGBA32. Unity decodes
            // the image, loading PNG as ARGB32 and JPEG as RGB24, and does not take GIF.
            Reinitialize(w, h, TextureFormat.RGBA32, false);
            return true;
        }

        /// <summary>
        /// Gives only a PNG signature and a header chunk with the size, with no pixel data. The
        /// JPEG encoders give the same PNG bytes.
        /// </summary>
        public byte[] EncodeToPNG() => ImageSize.BlankPng(width, height);
        public byte[] EncodeToJPG() => ImageSize.BlankPng(width, height);
        public byte[] EncodeToJPG(int quality) => ImageSize.BlankPng(width, height);
    }

    // Reads image sizes from their headers, and writes a blank image of a size.
    public static class ImageSize
    {
        public static bool TryRead(byte[] d, out int width, out int height)
        {
            width = height = 0;
            if (d == null || d.Length < 10) return false;
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                width = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19];
                height = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23];
                return true;
            }
            if (d[0] == 'G' && d[1] == 'I' && d[2] == 'F')
            {
                width = d[6] | d[7] << 8;
                height = d[8] | d[9] << 8;
                return true;
            }
            if (d[0] == 0xFF && d[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < d.Length)
                {
                    if (d[i] != 0xFF) { i++; continue; }
                    byte marker = d[i + 1];
                    int length = d[i + 2] << 8 | d[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        height = d[i + 5] << 8 | d[i + 6];
                        width = d[i + 7] << 8 | d[i + 8];
                        return true;
                    }
                    i += 2 + length;
                }
            }
            return false;
        }

        // A PNG of the given size: the signature and the header chunk that carries the size.
        public static byte[] BlankPng(int width, int height)
        {
            var png = new List<byte> { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R' };
            png.AddRange(BigEndian(width));
            png.AddRange(BigEndian(height));
            png.AddRange(new byte[] { 8, 6, 0, 0, 0, 0, 0, 0, 0 });
            return png.ToArray();
        }

        static byte[] BigEndian(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth, format) { }
        RenderTexture() : this(256, 256, 0) { }

        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool Create() => true;
        public void Release() { }
        /// <summary>
        /// Makes a new texture on each call, and ReleaseTemporary does nothing. Unity reuses these
        /// textures from a pool.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height) => new RenderTexture(width, height, 0);
        public static RenderTexture GetTemporary(int width, int height, int depth) => new RenderTexture(width, height, depth);
        public static RenderTexture GetTemporary(int width, int height, int depth, RenderTextureFormat format) => new RenderTexture(width, height, depth, format);
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        /// <summary>
        /// Centred on the origin whatever the pivot. In Unity the pivot shifts the bounds.
        /// </summary>
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) => Create(texture, rect, pivot, pixelsPerUnit);
    }

    public enum SpriteMeshType { FullRect, Tight }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader. Unity gives null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; foreach (var p in source.properties) properties[p.Key] = p.Value; }
        Material() { }

        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        public void SetColor(string name, Color value) => properties[name] = value;
        public Color GetColor(string name) => properties.TryGetValue(name, out object v) && v is Color c ? c : Color.white;
        public void SetFloat(string name, float value) => properties[name] = value;
        /// <summary>
        /// Stores the value under the number as text, so the name-based getters do not see it. In
        /// Unity an id from Shader.PropertyToID names the same property as its name.
        /// </summary>
        public void SetFloat(int id, float value) => properties[id.ToString()] = value;
        public float GetFloat(string name) => properties.TryGetValue(name, out object v) && v is float f ? f : 0f;
        public void SetInt(string name, int value) => properties[name] = (float)value;
        public int GetInt(string name) => (int)GetFloat(name);
        public void SetTexture(string name, Texture value) => properties[name] = value;
        public void SetTexture(int id, Texture value) => properties[id.ToString()] = value;
        public Texture GetTexture(string name) => properties.TryGetValue(name, out object v) ? v as Texture : null;
    }

    public class Mesh : Object
    {
        public Bounds bounds { get; set; } = new Bounds(Vector3.zero, Vector3.one);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }

    public class TextAsset : Object
    {
        public TextAsset() { }
        public TextAsset(string text) { this.text = text; }
        public string text { get; } = "";
        public byte[] bytes => System.Text.Encoding.UTF8.GetBytes(text);
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys { get; set; }

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) => new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));

        // Piecewise-linear between the keys.
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                {
                    Keyframe a = keys[i - 1], b = keys[i];
                    return Mathf.Lerp(a.value, b.value, (time - a.time) / Math.Max(1e-6f, b.time - a.time));
                }
            }
            return keys[keys.Length - 1].value;
        }
    }

    public struct Keyframe
    {
        public float time;
        public float value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }
}
