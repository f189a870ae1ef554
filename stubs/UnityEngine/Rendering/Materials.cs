// Stand-in for the Unity engine (UnityEngine): shaders, materials and property blocks that keep the values set on them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        internal static readonly Dictionary<int, object> globals = new Dictionary<int, object>();
        internal static readonly HashSet<string> globalKeywords = new HashSet<string>();

        public static Shader Find(string name)
        {
            // An unknown name creates and caches a new Shader here, so the result is never null.
            // Unity returns null when no shader of that name exists.
            lock (shaders) { if (!shaders.TryGetValue(name, out Shader s)) shaders[name] = s = new Shader { name = name }; return s; }
        }
        public static int PropertyToID(string name)
        {
            lock (ids) { if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1; return id; }
        }
        public static void SetGlobalVector(string name, Vector4 value) { globals[PropertyToID(name)] = value; }
    }

    // Property values keyed by Shader.PropertyToID, for Material, MaterialPropertyBlock, Renderer and Animator. A list
    // of pairs rather than a dictionary so that Object.Instantiate gives each copy its own values.
    [Serializable]
    internal sealed class PropertySheet
    {
        internal List<KeyValuePair<int, object>> values = new List<KeyValuePair<int, object>>();
        int Find(int id) { for (int i = 0; i < values.Count; i++) if (values[i].Key == id) return i; return -1; }
        internal void Set(int id, object v)
        {
            int i = Find(id);
            if (i < 0) values.Add(new KeyValuePair<int, object>(id, v)); else values[i] = new KeyValuePair<int, object>(id, v);
        }
        internal T Get<T>(int id) { int i = Find(id); return i >= 0 && values[i].Value is T t ? t : default(T); }
        internal bool Has(int id) { return Find(id) >= 0; }
        internal void CopyFrom(PropertySheet other) { values = new List<KeyValuePair<int, object>>(other.values); }
    }

    public class Material : Object
    {
        static readonly int colorId = Shader.PropertyToID("_Color"), mainTexId = Shader.PropertyToID("_MainTex");
        internal readonly PropertySheet sheet = new PropertySheet();
        List<string> keywords = new List<string>();
        internal Renderer instanceOwner;

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public Material(Shader shader) { this.shader = shader; sheet.Set(colorId, Color.white); }
        public Material(Material source) { shader = source.shader; name = source.name; renderQueue = source.renderQueue; CopyPropertiesFromMaterial(source); }

        public Color color { get { return GetColor(colorId); } set { SetColor(colorId, value); } }
        public Texture mainTexture { get { return GetTexture(mainTexId); } set { SetTexture(mainTexId, value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset(mainTexId); } set { SetTextureOffset(mainTexId, value); } }
        public void SetFloat(string name, float value) { sheet.Set(Shader.PropertyToID(name), value); }
        public void SetColor(string name, Color value) { sheet.Set(Shader.PropertyToID(name), value); }
        public void SetColor(int id, Color value) { sheet.Set(id, value); }
        public Color GetColor(int id) { return sheet.Get<Color>(id); }
        public void SetVector(string name, Vector4 value) { sheet.Set(Shader.PropertyToID(name), value); }
        public void SetTexture(string name, Texture value) { sheet.Set(Shader.PropertyToID(name), value); }
        public void SetTexture(int id, Texture value) { sheet.Set(id, value); }
        public Texture GetTexture(string name) { return sheet.Get<Texture>(Shader.PropertyToID(name)); }
        public Texture GetTexture(int id) { return sheet.Get<Texture>(id); }
        // A texture's scale and offset live beside its property, as Unity's "_ST" vector (scale.xy, offset.xy).
        Vector4 ST(int id) { return sheet.Has(~id) ? sheet.Get<Vector4>(~id) : new Vector4(1f, 1f, 0f, 0f); }
        public void SetTextureOffset(string name, Vector2 value) { SetTextureOffset(Shader.PropertyToID(name), value); }
        public void SetTextureOffset(int id, Vector2 value) { Vector4 st = ST(id); sheet.Set(~id, new Vector4(st.x, st.y, value.x, value.y)); }
        public Vector2 GetTextureOffset(int id) { Vector4 st = ST(id); return new Vector2(st.z, st.w); }
        public void EnableKeyword(string keyword) { if (!keywords.Contains(keyword)) keywords.Add(keyword); }
        /// <summary>
        /// Always reports success and activates nothing. Unity returns false when the pass should
        /// not be rendered.
        /// </summary>
        public bool SetPass(int pass) { return true; }
        public void CopyPropertiesFromMaterial(Material source)
        {
            foreach (var kv in source.sheet.values) sheet.Set(kv.Key, kv.Value);
            foreach (string k in source.keywords) EnableKeyword(k);
        }
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly PropertySheet sheet = new PropertySheet();
        public void SetFloat(string name, float value) { sheet.Set(Shader.PropertyToID(name), value); }
        public void SetFloat(int id, float value) { sheet.Set(id, value); }
        public void SetFloatArray(int id, float[] values) { sheet.Set(id, (float[])values.Clone()); }
        public void SetColor(int id, Color value) { sheet.Set(id, value); }
        public Color GetColor(string name) { return sheet.Get<Color>(Shader.PropertyToID(name)); }
        public void SetVector(int id, Vector4 value) { sheet.Set(id, value); }
        public void SetTexture(string name, Texture value) { sheet.Set(Shader.PropertyToID(name), value); }
    }
}
