// Stand-in for UnityEngine.AssetBundle and friends (UnityEngine.AssetBundleModule): a zip archive (or a folder) whose entry names are asset names.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        static readonly List<AssetBundle> s_loaded = new List<AssetBundle>();
        readonly List<(string key, string original, byte[] bytes)> m_entries = new List<(string, string, byte[])>();
        readonly Dictionary<(string, Type), Object> m_cache = new Dictionary<(string, Type), Object>();
        string m_file;

        public bool isStreamedSceneAssetBundle => m_entries.Count > 0 && m_entries.All(e => e.key.EndsWith(".unity"));

        public static AssetBundle LoadFromFile(string path) { return LoadFromFile(path, 0, 0); }
        public static AssetBundle LoadFromFile(string path, uint crc) { return LoadFromFile(path, crc, 0); }
        /// <summary>
        /// The crc argument is never checked here, while Unity compares a non-zero crc with the
        /// bundle's and fails the load on a mismatch.
        /// </summary>
        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset)
        {
            var full = string.IsNullOrEmpty(path) ? null : Path.GetFullPath(path);
            if (full == null || (!File.Exists(full) && !Directory.Exists(full)))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            if (s_loaded.Any(b => b.m_file == full))
            {
                Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            var ab = new AssetBundle { m_file = full, m_name = Path.GetFileName(full) };
            try
            {
                if (Directory.Exists(full))
                {
                    foreach (var f in Directory.GetFiles(full, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                        ab.Add(Path.GetRelativePath(full, f).Replace('\\', '/'), File.ReadAllBytes(f));
                }
                else using (var fs = File.OpenRead(full)) { fs.Seek((long)offset, SeekOrigin.Begin); ab.ReadZip(fs); }
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to read AssetBundle " + path + ": " + e.Message);
                return null;
            }
            s_loaded.Add(ab);
            return ab;
        }

        public static AssetBundle LoadFromMemory(byte[] binary) { return LoadFromMemory(binary, 0); }
        /// <summary>
        /// The crc argument is ignored here, while Unity verifies it when it is not zero.
        /// </summary>
        public static AssetBundle LoadFromMemory(byte[] binary, uint crc)
        {
            var ab = new AssetBundle { m_name = "memory" };
            try { ab.ReadZip(new MemoryStream(binary)); }
            catch (Exception e)
            {
                Debug.LogError("Failed to decompress data for the AssetBundle 'Memory': " + e.Message);
                return null;
            }
            s_loaded.Add(ab);
            return ab;
        }

        /// <summary>
        /// The bundle is loaded before this returns, so nothing runs in the background as it does
        /// in Unity; the crc overloads also drop their crc.
        /// </summary>
        public static AssetBundleCreateRequest LoadFromFileAsync(string path) { return Created(LoadFromFile(path)); }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc) { return Created(LoadFromFile(path)); }
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) { return Created(LoadFromMemory(binary)); }
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary, uint crc) { return Created(LoadFromMemory(binary)); }
        static AssetBundleCreateRequest Created(AssetBundle ab)
        {
            var r = new AssetBundleCreateRequest { m_bundle = ab };
            r.Poll(null);
            return r;
        }

        void ReadZip(Stream s)
        {
            using (var zip = new ZipArchive(s, ZipArchiveMode.Read))
                foreach (var e in zip.Entries)
                {
                    if (e.FullName.EndsWith("/")) continue;
                    using (var es = e.Open()) { var ms = new MemoryStream(); es.CopyTo(ms); Add(e.FullName, ms.ToArray()); }
                }
        }
        void Add(string name, byte[] bytes) { m_entries.Add((name.Replace('\\', '/').ToLowerInvariant(), name, bytes)); }

        static readonly string[] Images = { ".png", ".jpg", ".jpeg", ".tga", ".psd" };
        static string NoExt(string s) { int dot = s.LastIndexOf('.'), slash = s.LastIndexOf('/'); return dot > slash ? s.Substring(0, dot) : s; }
        static string FileOf(string s) { return s.Substring(s.LastIndexOf('/') + 1); }

        IEnumerable<(string key, string original, byte[] bytes)> Matches(string name)
        {
            var n = (name ?? "").Replace('\\', '/').ToLowerInvariant();
            var exact = m_entries.Where(e => e.key == n || NoExt(e.key) == n).ToList();
            return exact.Count > 0 ? exact : m_entries.Where(e => FileOf(e.key) == n || NoExt(FileOf(e.key)) == n);
        }

        Object Get((string key, string original, byte[] bytes) e, Type type)
        {
            var name = NoExt(FileOf(e.original));
            var ext = Path.GetExtension(e.key);
            if (!AssetDecode.Fits(name, ext, type)) return null;
            var k = (e.key, AssetDecode.CacheKind(type));
            if (!m_cache.TryGetValue(k, out var o) || o == null) m_cache[k] = o = AssetDecode.Decode(name, ext, e.bytes, type);
            return AssetDecode.As(o, type);
        }

        public bool Contains(string name) { return Matches(name).Any(); }
        public string[] GetAllAssetNames() { return m_entries.Where(e => !e.key.EndsWith(".unity")).Select(e => e.key).ToArray(); }
        public string[] GetAllScenePaths() { return m_entries.Where(e => e.key.EndsWith(".unity")).Select(e => e.original).ToArray(); }

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
        public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }
        public Object LoadAsset(string name, Type type)
        {
            foreach (var e in Matches(name)) { var o = Get(e, type); if (o != null) return o; }
            return null;
        }
        public Object[] LoadAllAssets() { return LoadAllAssets(typeof(Object)); }
        public T[] LoadAllAssets<T>() where T : Object { return LoadAllAssets(typeof(T)).Cast<T>().ToArray(); }
        // Asked for every type, an image also gives its sprite, as a sub-asset after the texture.
        public Object[] LoadAllAssets(Type type)
        {
            return m_entries.Where(e => !e.key.EndsWith(".unity"))
                .SelectMany(e => type == typeof(Object) && Images.Contains(Path.GetExtension(e.key)) ? new[] { Get(e, type), Get(e, typeof(Sprite)) } : new[] { Get(e, type) })
                .Where(o => o != null).ToArray();
        }

        /// <summary>
        /// Assets are loaded before the request is returned, unlike Unity, where the load goes on
        /// over later frames.
        /// </summary>
        public AssetBundleRequest LoadAssetAsync(string name) { return Request(new[] { LoadAsset(name) }); }
        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object { return Request(new[] { LoadAsset(name, typeof(T)) }); }
        public AssetBundleRequest LoadAssetAsync(string name, Type type) { return Request(new[] { LoadAsset(name, type) }); }
        public AssetBundleRequest LoadAllAssetsAsync() { return Request(LoadAllAssets()); }
        public AssetBundleRequest LoadAllAssetsAsync<T>() where T : Object { return Request(LoadAllAssets(typeof(T))); }
        public AssetBundleRequest LoadAllAssetsAsync(Type type) { return Request(LoadAllAssets(type)); }
        static AssetBundleRequest Request(Object[] all)
        {
            var r = new AssetBundleRequest { m_all = all.Where(o => o != null).ToArray() };
            r.m_asset = r.m_all.FirstOrDefault();
            r.Poll(null);
            return r;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            s_loaded.Remove(this);
            if (unloadAllLoadedObjects) foreach (var o in m_cache.Values) FrameLoop.DestroyNow(o);
            m_cache.Clear();
            m_destroyed = true;
        }
        public static AssetBundle[] GetAllLoadedAssetBundles() { return s_loaded.ToArray(); }
        public static void UnloadAllAssetBundles(bool unloadAllObjects) { foreach (var b in s_loaded.ToArray()) b.Unload(unloadAllObjects); }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundle m_bundle;
        public AssetBundle assetBundle => m_bundle;
    }

    public class AssetBundleRequest : ResourceRequest
    {
        internal Object[] m_all;
        public Object[] allAssets => m_all;
    }

    // Manifest entry "AssetBundleManifest" (any extension): {"bundles": {"name": ["dependency", ...]}}.
    public class AssetBundleManifest : Object
    {
        readonly Dictionary<string, string[]> m_deps = new Dictionary<string, string[]>();

        internal AssetBundleManifest(byte[] json)
        {
            using (var doc = JsonDocument.Parse(json))
                foreach (var p in doc.RootElement.GetProperty("bundles").EnumerateObject())
                    m_deps[p.Name] = p.Value.EnumerateArray().Select(x => x.GetString()).ToArray();
        }

        public string[] GetAllAssetBundles() { return m_deps.Keys.ToArray(); }
        public string[] GetDirectDependencies(string assetBundleName) { return m_deps.TryGetValue(assetBundleName, out var d) ? d.ToArray() : new string[0]; }
        public string[] GetAllDependencies(string assetBundleName)
        {
            var result = new List<string>();
            var todo = new Stack<string>(GetDirectDependencies(assetBundleName).Reverse());
            while (todo.Count > 0)
            {
                var d = todo.Pop();
                if (d == assetBundleName || result.Contains(d)) continue;
                result.Add(d);
                foreach (var x in GetDirectDependencies(d).Reverse()) todo.Push(x);
            }
            return result.ToArray();
        }
    }
}
