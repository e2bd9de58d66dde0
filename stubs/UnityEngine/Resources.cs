// Stand-in for UnityEngine.Resources, TextAsset, ScriptableObject and the stand-in asset formats (prefab/asset JSON, blank art).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(string name, byte[] bytes) { m_name = name; m_bytes = bytes; }
        public byte[] bytes => m_bytes;
        public string text
        {
            get
            {
                int skip = m_bytes.Length >= 3 && m_bytes[0] == 0xEF && m_bytes[1] == 0xBB && m_bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_bytes, skip, m_bytes.Length - skip);
            }
        }
        public override string ToString() { return text; }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(string className) { var t = TypeFinder.Find(className); return t == null ? null : CreateInstance(t); }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.m_name = "";
            FrameLoop.Call(so, "Awake");
            FrameLoop.Call(so, "OnEnable");
            return so;
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_asset;
        public Object asset => m_asset;
    }

    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> s_cache = new Dictionary<(string, Type), Object>();

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            var root = Application.dataPath + "/Resources";
            var dir = AssetDecode.FindDir(root, Path.GetDirectoryName(path.Replace('\\', '/')));
            if (dir == null) return null;
            var baseName = Path.GetFileName(path);
            var files = Directory.GetFiles(dir).Where(f => !f.EndsWith(".meta") && (Path.GetFileName(f).Equals(baseName, StringComparison.OrdinalIgnoreCase)
                || Path.GetFileNameWithoutExtension(f).Equals(baseName, StringComparison.OrdinalIgnoreCase))).OrderBy(f => f, StringComparer.Ordinal);
            foreach (var f in files)
            {
                var o = LoadFile(f, systemTypeInstance);
                if (o != null) return o;
            }
            return null;
        }

        static Object LoadFile(string file, Type type)
        {
            var ext = Path.GetExtension(file).ToLowerInvariant();
            if (!AssetDecode.Fits(Path.GetFileNameWithoutExtension(file), ext, type)) return null;
            var key = (file, AssetDecode.CacheKind(type));
            if (!s_cache.TryGetValue(key, out var o) || o == null)
                s_cache[key] = o = AssetDecode.Decode(Path.GetFileNameWithoutExtension(file), ext, File.ReadAllBytes(file), type);
            return AssetDecode.As(o, type);
        }

        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var dir = AssetDecode.FindDir(Application.dataPath + "/Resources", path);
            if (dir == null) { var one = Load(path, systemTypeInstance); return one == null ? new Object[0] : new[] { one }; }
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".meta")).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => LoadFile(f, systemTypeInstance)).Where(o => o != null).ToArray();
        }

        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
        /// <summary>
        /// In this stub the asset is loaded inside this call, so the request already holds it on
        /// return; Unity loads it in the background over later frames.
        /// </summary>
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var r = new ResourceRequest { m_asset = Load(path, type) };
            r.Poll(null);
            return r;
        }

        /// <summary>
        /// In this stub only the load-cache entries holding this exact object are dropped, so a
        /// later Load decodes a new object; Unity instead releases the asset's loaded data.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (var k in s_cache.Where(p => ReferenceEquals(p.Value, assetToUnload)).Select(p => p.Key).ToList()) s_cache.Remove(k);
        }
        /// <summary>
        /// In this stub nothing is unloaded and the load cache stays as it is, unlike Unity, which
        /// frees the assets that nothing references any more.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Poll(null);
            return op;
        }
        internal static void Reset() { s_cache.Clear(); }
    }

    // The stand-in asset formats, shared by Resources and AssetBundle. Art types (Sprite, Texture2D, AudioClip, ...) are blank:
    // made with a static FromAsset(string name, byte[] bytes) on the type when it has one, else its parameterless constructor.
    internal static class AssetDecode
    {
        static readonly string[] Placeholders = { ".png", ".jpg", ".jpeg", ".tga", ".psd", ".bmp", ".gif", ".exr", ".wav", ".mp3", ".ogg", ".aif", ".mat", ".ttf", ".otf", ".fontsettings", ".shader", ".anim", ".controller", ".spriteatlas", ".mesh", ".fbx", ".physicmaterial", ".mixer", ".rendertexture", ".unity" };
        const string Manifest = "assetbundlemanifest";
        static readonly Dictionary<string, string> Untyped = new Dictionary<string, string>
        {
            { ".png", "UnityEngine.Texture2D" }, { ".jpg", "UnityEngine.Texture2D" }, { ".jpeg", "UnityEngine.Texture2D" }, { ".tga", "UnityEngine.Texture2D" },
            { ".psd", "UnityEngine.Texture2D" }, { ".wav", "UnityEngine.AudioClip" }, { ".mp3", "UnityEngine.AudioClip" }, { ".ogg", "UnityEngine.AudioClip" },
            { ".mat", "UnityEngine.Material" }, { ".ttf", "UnityEngine.Font" }, { ".otf", "UnityEngine.Font" }, { ".shader", "UnityEngine.Shader" },
            { ".anim", "UnityEngine.AnimationClip" }, { ".controller", "UnityEngine.RuntimeAnimatorController" }, { ".spriteatlas", "UnityEngine.U2D.SpriteAtlas" },
        };

        internal static string FindDir(string root, string rel)
        {
            var dir = root;
            if (!Directory.Exists(dir)) return null;
            foreach (var part in (rel ?? "").Replace('\\', '/').Split('/'))
            {
                if (part.Length == 0) continue;
                dir = Directory.GetDirectories(dir).FirstOrDefault(d => Path.GetFileName(d).Equals(part, StringComparison.OrdinalIgnoreCase));
                if (dir == null) return null;
            }
            return dir;
        }

        internal static Type CacheKind(Type wanted)
        {
            return typeof(Component).IsAssignableFrom(wanted) || wanted == typeof(Object) ? typeof(Object) : wanted;
        }

        internal static bool Fits(string name, string ext, Type wanted)
        {
            bool manifest = name.Equals(Manifest, StringComparison.OrdinalIgnoreCase);
            if (wanted == typeof(AssetBundleManifest)) return manifest;
            if (wanted == typeof(Object)) return ext != ".unity";
            if (wanted == typeof(GameObject) || typeof(Component).IsAssignableFrom(wanted)) return ext == ".prefab";
            if (ext == ".prefab" || manifest) return false;
            if (wanted == typeof(TextAsset)) return ext != ".asset" && !Placeholders.Contains(ext);
            return ext == ".asset" || (!typeof(ScriptableObject).IsAssignableFrom(wanted) && Placeholders.Contains(ext));
        }

        internal static Object As(Object o, Type wanted)
        {
            if (o == null) return null;
            if (typeof(Component).IsAssignableFrom(wanted)) return (o as GameObject)?.GetComponent(wanted);
            return wanted.IsInstanceOfType(o) ? o : null;
        }

        internal static Object Decode(string name, string ext, byte[] bytes, Type wanted)
        {
            try
            {
                if (name.Equals(Manifest, StringComparison.OrdinalIgnoreCase)) return new AssetBundleManifest(bytes) { m_name = "AssetBundleManifest" };
                if (ext == ".prefab") return LoadPrefab(bytes, name);
                if (ext == ".asset")
                {
                    using (var doc = JsonDocument.Parse(bytes))
                    {
                        var t = TypeFinder.Find(doc.RootElement.GetProperty("type").GetString());
                        if (t == null || !wanted.IsAssignableFrom(t)) return null;
                        var o = typeof(ScriptableObject).IsAssignableFrom(t) ? ScriptableObject.CreateInstance(t) : Blank(t, name, bytes);
                        o.m_name = name;
                        if (doc.RootElement.TryGetProperty("fields", out var fields)) Serial.Assign(o, fields, null, false);
                        return o;
                    }
                }
                if (wanted == typeof(Object))
                    wanted = (Untyped.TryGetValue(ext, out var kind) ? TypeFinder.Find(kind) : null) ?? typeof(TextAsset);
                if (wanted == typeof(TextAsset)) return new TextAsset(name, bytes);
                return Blank(wanted, name, bytes);
            }
            catch (Exception e)
            {
                Debug.LogError("Cannot load asset " + name + ext + ": " + e.Message);
                return null;
            }
        }

        internal static Object Blank(Type t, string name, byte[] bytes)
        {
            var f = t.GetMethod("FromAsset", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(string), typeof(byte[]) }, null);
            var o = f != null ? (Object)f.Invoke(null, new object[] { name, bytes }) : t.IsAbstract ? null : (Object)Activator.CreateInstance(t, true);
            if (o != null) o.m_name = name;
            return o;
        }

        // Prefab JSON: {name, active, layer, tag, components:[{type, fields}], children:[...]}; loaded as an inactive-in-world template.
        internal static GameObject LoadPrefab(byte[] bytes, string name)
        {
            using (var doc = JsonDocument.Parse(bytes, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
            {
                var pending = new List<(Component, JsonElement)>();
                GameObject root;
                GameObject.s_buildingAsset = true;
                try { root = Node(doc.RootElement, null, pending); }
                finally { GameObject.s_buildingAsset = false; }
                if (!doc.RootElement.TryGetProperty("name", out _)) root.m_name = name;
                foreach (var (c, fields) in pending) Serial.Assign(c, fields, (r, t) => Ref(root, r, t), false);
                return root;
            }
        }

        static GameObject Node(JsonElement e, Transform parent, List<(Component, JsonElement)> pending)
        {
            var go = new GameObject(e.TryGetProperty("name", out var n) ? n.GetString() : "GameObject");
            if (e.TryGetProperty("active", out var a)) go.m_activeSelf = a.GetBoolean();
            if (e.TryGetProperty("layer", out var l)) go.layer = l.GetInt32();
            if (e.TryGetProperty("tag", out var tg)) go.tag = tg.GetString();
            if (parent != null) { go.m_transform.m_parent = parent; parent.m_children.Add(go.m_transform); }
            var claimed = new HashSet<Component>();
            if (e.TryGetProperty("components", out var comps))
                foreach (var ce in comps.EnumerateArray())
                {
                    var tn = ce.GetProperty("type").GetString();
                    var t = TypeFinder.Find(tn);
                    if (t == null || !typeof(Component).IsAssignableFrom(t)) { Debug.LogWarning("Prefab " + go.name + ": unknown component type " + tn); continue; }
                    var c = go.m_components.FirstOrDefault(x => x.GetType() == t && !claimed.Contains(x)) ?? go.AddComponent(t);
                    claimed.Add(c);
                    if (ce.TryGetProperty("enabled", out var en) && c is Behaviour b) b.enabled = en.GetBoolean();
                    if (ce.TryGetProperty("fields", out var f)) pending.Add((c, f.Clone()));
                }
            if (e.TryGetProperty("children", out var ch))
                foreach (var ce in ch.EnumerateArray()) Node(ce, go.m_transform, pending);
            return go;
        }

        static object Ref(GameObject root, string r, Type fieldType)
        {
            var parts = (r ?? "").Split(':');
            var t = parts[0].Length == 0 ? root.m_transform : root.m_transform.Find(parts[0]);
            if (t == null) { Debug.LogWarning("Prefab " + root.name + ": no object at " + r); return null; }
            if (parts.Length > 1) return t.m_gameObject.GetComponent(TypeFinder.Find(parts[1]) ?? typeof(void));
            if (fieldType == typeof(GameObject) || fieldType == typeof(Object)) return t.m_gameObject;
            return typeof(Component).IsAssignableFrom(fieldType) ? t.m_gameObject.GetComponent(fieldType) : null;
        }
    }
}
