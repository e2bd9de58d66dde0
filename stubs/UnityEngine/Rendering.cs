// Stand-in for UnityEngine's renderers, materials, shaders, textures and sprites (UnityEngine.CoreModule), written from the callers in src/.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] mats = new Material[0];
        bool[] owned = new bool[0];
        Dictionary<int, object> block;
        string layerName = "Default";

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName
        {
            get { return SortingLayers.Name(sortingLayerID) ?? layerName; }
            // Assigning an unknown name makes a new layer on the spot in this stub; in Unity,
            // sorting layers exist only as set up in the project's Tags and Layers settings.
            set { layerName = value; sortingLayerID = SortingLayers.Id(value); }
        }
        /// <summary>
        /// Only the enabled flag and active-in-hierarchy are checked here; in Unity, isVisible is
        /// true only while some camera actually renders this renderer.
        /// </summary>
        public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }

        public Material sharedMaterial
        {
            get { return mats.Length > 0 ? mats[0] : null; }
            set { if (mats.Length == 0) sharedMaterials = new[] { value }; else { mats[0] = value; owned[0] = false; } }
        }
        public Material[] sharedMaterials
        {
            get { return (Material[])mats.Clone(); }
            set { mats = value == null ? new Material[0] : (Material[])value.Clone(); owned = new bool[mats.Length]; }
        }
        // Reading material(s) gives this renderer its own copies, as Unity does.
        public Material material
        {
            get { return mats.Length > 0 ? Own(0) : null; }
            set { sharedMaterial = value; }
        }
        public Material[] materials
        {
            get { for (int i = 0; i < mats.Length; i++) Own(i); return (Material[])mats.Clone(); }
            set { sharedMaterials = value; }
        }
        Material Own(int i)
        {
            if (!owned[i] && mats[i] != null)
            {
                mats[i] = new Material(mats[i]);
                mats[i].name += " (Instance)";
                owned[i] = true;
            }
            return mats[i];
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            block = properties == null ? null : new Dictionary<int, object>(properties.values);
        }
        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.values.Clear();
            if (block != null) foreach (var kv in block) dest.values[kv.Key] = kv.Value;
        }
    }

    internal static class SortingLayers
    {
        static readonly List<string> names = new List<string> { "Default" };
        public static int Id(string name)
        {
            int i = names.IndexOf(name);
            if (i < 0) { names.Add(name); i = names.Count - 1; }
            return i;
        }
        public static string Name(int id) { return id >= 0 && id < names.Count ? names[id] : null; }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class LineRenderer : Renderer
    {
        List<Vector3> points = new List<Vector3> { Vector3.zero, new Vector3(0, 0, 1) };
        public bool useWorldSpace { get; set; } = true;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public int positionCount
        {
            get { return points.Count; }
            set
            {
                while (points.Count > value) points.RemoveAt(points.Count - 1);
                while (points.Count < value) points.Add(Vector3.zero);
            }
        }
        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= points.Count)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }
            points[index] = position;
        }
        public Vector3 GetPosition(int index) { return points[index]; }
        /// <summary>
        /// Replacing the list makes positionCount equal to the array's length, whereas Unity keeps
        /// positionCount and copies only that many positions.
        /// </summary>
        public void SetPositions(Vector3[] positions) { points = new List<Vector3>(positions); }
    }

    public class TrailRenderer : Renderer
    {
        /// <summary>
        /// Points never expire here, unlike Unity, which drops trail points older than time
        /// seconds.
        /// </summary>
        readonly List<Vector3> points = new List<Vector3>();
        public float time { get; set; } = 5f;
        public bool autodestruct { get; set; }
        public bool emitting { get; set; } = true;
        public int positionCount { get { return points.Count; } }
        public void AddPosition(Vector3 position) { points.Add(position); }
        public Vector3 GetPosition(int index) { return points[index]; }
        public void Clear() { points.Clear(); }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// Here mesh is the very object held in sharedMesh, whereas in Unity reading mesh gives
        /// this filter its own copy of the shared mesh.
        /// </summary>
        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
    }

    public class Mesh : Object { }
    public class Font : Object { }

    public class Material : Object
    {
        internal readonly Dictionary<int, object> values = new Dictionary<int, object>();
        readonly HashSet<string> keywords = new HashSet<string>();
        readonly HashSet<string> disabledPasses = new HashSet<string>();

        public Material() : this(Shader.Find("Standard")) { }
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            values = new Dictionary<int, object>(source.values);
            keywords = new HashSet<string>(source.keywords);
            disabledPasses = new HashSet<string>(source.disabledPasses);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        /// <summary>
        /// True only for properties set on this material, whereas Unity answers whether the
        /// material's shader declares the property.
        /// </summary>
        public bool HasProperty(int nameID) { return values.ContainsKey(nameID); }
        public bool HasProperty(string name) { return HasProperty(Shader.PropertyToID(name)); }
        /// <summary>
        /// An unset float or color reads as the type's default here (0, or fully transparent
        /// black), whereas Unity reads the default the shader declares.
        /// </summary>
        T Get<T>(int id) { object v; return values.TryGetValue(id, out v) && v is T ? (T)v : default(T); }
        public void SetFloat(int nameID, float value) { values[nameID] = value; }
        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public float GetFloat(int nameID) { return Get<float>(nameID); }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public void SetColor(int nameID, Color value) { values[nameID] = value; }
        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public Color GetColor(int nameID) { return Get<Color>(nameID); }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public void SetVector(string name, Vector4 value) { values[Shader.PropertyToID(name)] = value; }
        public Vector4 GetVector(string name) { return Get<Vector4>(Shader.PropertyToID(name)); }
        public void SetTexture(string name, Texture value) { values[Shader.PropertyToID(name)] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(Shader.PropertyToID(name)); }
        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }
        public void SetShaderPassEnabled(string passName, bool enabled)
        {
            if (enabled) disabledPasses.Remove(passName); else disabledPasses.Add(passName);
        }
        public bool GetShaderPassEnabled(string passName) { return !disabledPasses.Contains(passName); }
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, object> values = new Dictionary<int, object>();
        public bool isEmpty { get { return values.Count == 0; } }
        public void Clear() { values.Clear(); }
        public void SetFloat(int nameID, float value) { values[nameID] = value; }
        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public float GetFloat(int nameID) { object v; return values.TryGetValue(nameID, out v) && v is float ? (float)v : 0f; }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public void SetColor(int nameID, Color value) { values[nameID] = value; }
        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public Color GetColor(int nameID) { object v; return values.TryGetValue(nameID, out v) && v is Color ? (Color)v : default(Color); }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        public static int globalMaximumLOD { get; set; } = int.MaxValue;
        public int maximumLOD { get; set; } = int.MaxValue;

        public static Shader Find(string name)
        {
            Shader s;
            lock (found)
            {
                // Any name yields a shader here, created and cached on first use, whereas Unity's
                // Shader.Find returns null for a shader it cannot find.
                if (!found.TryGetValue(name, out s)) found[name] = s = new Shader { name = name };
            }
            return s;
        }
        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                int id;
                if (!ids.TryGetValue(name, out id)) ids[name] = id = ids.Count + 1;
                return id;
            }
        }
    }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        public TextureFormat format { get; private set; }

        public Texture2D() : this(4, 4) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.format = format;
            Reinitialize(width, height);
        }
        // Resources/AssetBundle placeholder: the size comes from the PNG or JPEG header when there is one.
        internal static Texture2D FromAsset(string name, byte[] bytes)
        {
            var t = new Texture2D();
            int w, h;
            if (ImageSize(bytes, out w, out h)) t.Reinitialize(w, h);
            return t;
        }
        void Reinitialize(int w, int h)
        {
            width = w;
            height = h;
            pixels = new Color[w * h];
        }

        public Color GetPixel(int x, int y)
        {
            // Out-of-range coordinates are always clamped here, ignoring wrapMode, whereas Unity
            // clamps or repeats them according to the texture's wrap mode.
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return pixels[y * width + x];
        }
        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color;
        }
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        // The active render texture holds no drawn pixels, so the read region becomes opaque black.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, Color.black);
        }

        // Only the size is read from the PNG or JPEG header; the pixels stay blank.
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            int w, h;
            if (!ImageSize(data, out w, out h))
            {
                Reinitialize(8, 8);
                return false;
            }
            Reinitialize(w, h);
            return true;
        }

        static bool ImageSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null || d.Length < 24) return false;
            if (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                w = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19];
                h = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23];
                return w > 0 && h > 0;
            }
            if (d[0] != 0xFF || d[1] != 0xD8) return false;
            for (int i = 2; i + 9 < d.Length;)
            {
                if (d[i] != 0xFF) { i++; continue; }
                int marker = d[i + 1];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    h = d[i + 5] << 8 | d[i + 6];
                    w = d[i + 7] << 8 | d[i + 8];
                    return w > 0 && h > 0;
                }
                if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { i += 2; continue; }
                i += 2 + (d[i + 2] << 8 | d[i + 3]);
            }
            return false;
        }

        // An 8-bit RGBA PNG of the current pixels.
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    Color c = pixels[y * width + x];
                    raw.WriteByte(Byte(c.r)); raw.WriteByte(Byte(c.g)); raw.WriteByte(Byte(c.b)); raw.WriteByte(Byte(c.a));
                }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true)) raw.WriteTo(zs);
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 }, 0, 8);
            var ihdr = new byte[13];
            BigEndian(ihdr, 0, width); BigEndian(ihdr, 4, height);
            ihdr[8] = 8; ihdr[9] = 6;
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }
        static byte Byte(float f) { return (byte)Mathf.Clamp(Mathf.RoundToInt(f * 255f), 0, 255); }
        static void BigEndian(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            BigEndian(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            var body = new byte[4 + data.Length];
            Array.Copy(head, 4, body, 0, 4);
            Array.Copy(data, 0, body, 4, data.Length);
            var crc = new byte[4];
            BigEndian(crc, 0, (int)Crc32.Of(body));
            s.Write(head, 0, 8); s.Write(data, 0, data.Length); s.Write(crc, 0, 4);
        }
    }

    internal static class Crc32
    {
        static readonly uint[] table = Make();
        static uint[] Make()
        {
            var t = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                t[n] = c;
            }
            return t;
        }
        public static uint Of(byte[] data)
        {
            uint c = 0xFFFFFFFFu;
            foreach (byte b in data) c = table[(c ^ b) & 0xFF] ^ (c >> 8);
            return c ^ 0xFFFFFFFFu;
        }
    }

    public class RenderTexture : Texture
    {
        static readonly List<RenderTexture> pool = new List<RenderTexture>();
        public static RenderTexture active { get; set; }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool created { get; private set; }

        public RenderTexture() : this(256, 256, 24, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public bool Create() { return created = true; }
        public void Release() { created = false; }
        public bool IsCreated() { return created; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            int i = pool.FindIndex(t => t.width == width && t.height == height && t.depth == depthBuffer && t.format == format);
            if (i < 0) return new RenderTexture(width, height, depthBuffer, format) { created = true };
            var rt = pool[i];
            pool.RemoveAt(i);
            return rt;
        }
        public static void ReleaseTemporary(RenderTexture temp)
        {
            // Pooled textures are kept for as long as the program runs, whereas Unity frees
            // temporary render textures that go unused for a few frames.
            if (temp != null && !pool.Contains(temp)) pool.Add(temp);
        }
    }

    // Nothing is drawn, so a blit has no effect on the destination.
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }

        public Sprite()
        {
            texture = new Texture2D();
            rect = new Rect(0, 0, texture.width, texture.height);
            pivot = rect.size * 0.5f;
        }

        internal static Sprite FromAsset(string name, byte[] bytes)
        {
            var t = Texture2D.FromAsset(name, bytes);
            return Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f));
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
        }

        public Bounds bounds
        {
            get
            {
                Vector2 size = rect.size / pixelsPerUnit;
                Vector2 center = (rect.size * 0.5f - pivot) / pixelsPerUnit;
                return new Bounds(new Vector3(center.x, center.y, 0), new Vector3(size.x, size.y, 0));
            }
        }
    }

    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, RGB565 = 4, ARGB4444 = 5, Default = 7 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
}
