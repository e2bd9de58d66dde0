// Stand-in for UnityEngine.JsonUtility (UnityEngine.JSONSerializeModule), plus the field reader shared by the prefab and asset loaders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) { return ToJson(obj, false); }
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = prettyPrint, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                Serial.Write(w, obj, obj.GetType(), 0);
            return Encoding.UTF8.GetString(ms.ToArray());
        }
        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            // The type is not checked here, so a UnityEngine.Object subclass or an abstract type
            // goes on to Activator.CreateInstance, whereas Unity's FromJson rejects both with an
            // ArgumentException.
            var obj = Activator.CreateInstance(type, true);
            FromJsonOverwrite(json, obj);
            return obj;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            // An empty or null string throws here, whereas Unity's FromJsonOverwrite returns
            // without change. Malformed JSON gives a JsonException rather than Unity's
            // ArgumentException.
            using (var doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
                Serial.Assign(objectToOverwrite, doc.RootElement, null, true);
        }
    }

    internal static class TypeFinder
    {
        static readonly Dictionary<string, Type> s_cache = new Dictionary<string, Type>();

        internal static Type Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (s_cache)
            {
                if (s_cache.TryGetValue(name, out var t)) return t;
                var asms = AppDomain.CurrentDomain.GetAssemblies().OrderBy(a => a == typeof(TypeFinder).Assembly ? 0 : 1).ToList();
                t = asms.Select(a => a.GetType(name, false)).FirstOrDefault(x => x != null)
                    ?? asms.SelectMany(Types).Where(x => x.Name == name || x.FullName == name)
                        .OrderBy(x => typeof(Object).IsAssignableFrom(x) ? 0 : 1).FirstOrDefault();
                if (t != null) s_cache[name] = t;
                return t;
            }
        }
        static IEnumerable<Type> Types(Assembly a)
        {
            try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null); }
        }
    }

    // Reads JSON values into fields (prefabs, .asset files, JsonUtility) and writes serialized fields back out.
    internal static class Serial
    {
        internal static bool IsSerialized(FieldInfo f)
        {
            return !f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));
        }

        static IEnumerable<FieldInfo> Fields(Type t)
        {
            var chain = new List<Type>();
            for (; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType) chain.Insert(0, t);
            return chain.SelectMany(x => x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
        }

        // resolve(refText, fieldType) answers {"ref": ...} values; strict keeps to serialized fields only.
        internal static void Assign(object target, JsonElement fields, Func<string, Type, object> resolve, bool strict)
        {
            if (fields.ValueKind != JsonValueKind.Object) return;
            var type = target.GetType();
            var all = Fields(type).ToList();
            foreach (var p in fields.EnumerateObject())
            {
                var f = all.LastOrDefault(x => x.Name == p.Name && (!strict || IsSerialized(x)))
                    ?? (strict ? null : all.LastOrDefault(x => x.Name == "<" + p.Name + ">k__BackingField"));
                try
                {
                    if (f != null) { f.SetValue(target, Read(p.Value, f.FieldType, resolve)); continue; }
                    if (strict) continue;
                    var prop = type.GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public);
                    if (prop != null && prop.CanWrite) prop.SetValue(target, Read(p.Value, prop.PropertyType, resolve));
                    else Debug.LogWarning("No field '" + p.Name + "' on " + type.Name);
                }
                catch (Exception e) { Debug.LogWarning("Cannot set " + type.Name + "." + p.Name + ": " + e.Message); }
            }
        }

        internal static object Read(JsonElement e, Type t, Func<string, Type, object> resolve)
        {
            if (e.ValueKind == JsonValueKind.Null || e.ValueKind == JsonValueKind.Undefined) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (typeof(Object).IsAssignableFrom(t))
            {
                if (e.ValueKind == JsonValueKind.Object && e.TryGetProperty("ref", out var r)) return resolve?.Invoke(r.GetString(), t);
                if (e.ValueKind == JsonValueKind.String) return Resources.Load(e.GetString(), t);
                return null;
            }
            if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            if (t == typeof(bool)) return e.ValueKind == JsonValueKind.True || (e.ValueKind == JsonValueKind.Number && e.GetDouble() != 0) || (e.ValueKind == JsonValueKind.String && bool.Parse(e.GetString()));
            if (t.IsEnum)
                return e.ValueKind == JsonValueKind.String ? Enum.Parse(t, e.GetString(), true) : Enum.ToObject(t, e.GetInt64());
            if (t.IsPrimitive || t == typeof(decimal))
            {
                if (e.ValueKind == JsonValueKind.String) return Convert.ChangeType(e.GetString(), t, CultureInfo.InvariantCulture);
                if (e.TryGetInt64(out var l) && t != typeof(float) && t != typeof(double)) return Convert.ChangeType(l, t);
                return Convert.ChangeType(e.GetDouble(), t, CultureInfo.InvariantCulture);
            }
            if (t.IsArray)
            {
                var items = e.EnumerateArray().Select(x => Read(x, t.GetElementType(), resolve)).ToList();
                var a = Array.CreateInstance(t.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
                return a;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var x in e.EnumerateArray()) list.Add(Read(x, t.GetGenericArguments()[0], resolve));
                return list;
            }
            var obj = Activator.CreateInstance(t, true);
            if (e.ValueKind == JsonValueKind.Array)
            {
                var fs = t.GetFields(BindingFlags.Instance | BindingFlags.Public).OrderBy(f => f.MetadataToken).ToArray();
                int i = 0;
                foreach (var x in e.EnumerateArray()) { if (i >= fs.Length) break; fs[i].SetValue(obj, Read(x, fs[i].FieldType, resolve)); i++; }
            }
            else Assign(obj, e, resolve, false);
            return obj;
        }

        internal static void Write(Utf8JsonWriter w, object v, Type t, int depth)
        {
            // A null field of a serializable class type is written as null. Unity's serializer
            // keeps no null for such a field and writes an object of default values instead.
            if (v == null) { if (t == typeof(string)) w.WriteStringValue(""); else w.WriteNullValue(); return; }
            t = v.GetType();
            switch (v)
            {
                case string s: w.WriteStringValue(s); return;
                case bool b: w.WriteBooleanValue(b); return;
                case Enum en: w.WriteNumberValue(Convert.ToInt64(en)); return;
                case float f: w.WriteNumberValue(f); return;
                case double d: w.WriteNumberValue(d); return;
                case char c: w.WriteNumberValue(c); return;
                case Object o when depth > 0: w.WriteStartObject(); w.WriteNumber("instanceID", o.GetInstanceID()); w.WriteEndObject(); return;
            }
            if (t.IsPrimitive || v is decimal) { w.WriteRawValue(Convert.ToString(v, CultureInfo.InvariantCulture)); return; }
            if (v is IList list)
            {
                w.WriteStartArray();
                foreach (var x in list) Write(w, x, x?.GetType() ?? typeof(object), depth + 1);
                w.WriteEndArray();
                return;
            }
            w.WriteStartObject();
            if (depth < 10)
                foreach (var f in Fields(t).Where(IsSerialized))
                {
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType) || typeof(IDictionary).IsAssignableFrom(f.FieldType)) continue;
                    w.WritePropertyName(f.Name);
                    Write(w, f.GetValue(v), f.FieldType, depth + 1);
                }
            w.WriteEndObject();
        }
    }
}
