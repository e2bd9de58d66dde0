// Stand-in for UnityEngine.Object.Instantiate's copy (UnityEngine.CoreModule): deep copy of a hierarchy, references inside it remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly string[] StubNamespaces = { "UnityEngine", "TMPro", "DG.Tweening", "HedgehogTeam", "PathologicalGames", "SA.Common" };
        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? pos, Quaternion? rot)
        {
            if (ReferenceEquals(original, null) || original.m_destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.m_gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (srcGo == null)
            {
                var copy = (Object)NewInstance(original.GetType());
                CopyFields(original, copy, map, 0);
                copy.m_name = original.m_name + "(Clone)";
                return copy;
            }
            var pairs = new List<(Component s, Component d)>();
            var root = Build(srcGo, null, map, pairs);
            root.m_name = srcGo.m_name + "(Clone)";
            foreach (var (s, d) in pairs) CopyFields(s, d, map, 0);
            var st = srcGo.m_transform;
            var rt = root.m_transform;
            if (parent == null && pos == null) worldSpace = true;
            if (worldSpace) { rt.localPosition = st.position; rt.localRotation = st.rotation; rt.localScale = st.lossyScale; }
            else { rt.localPosition = st.localPosition; rt.localRotation = st.localRotation; rt.localScale = st.localScale; }
            if (parent != null)
            {
                rt.m_parent = parent;
                parent.m_children.Add(rt);
                root.m_scene = null;
                if (worldSpace)
                {
                    var p = rt.localPosition; var r = rt.localRotation; var ls = parent.lossyScale;
                    rt.position = p; rt.rotation = r;
                    rt.localScale = new Vector3(rt.localScale.x / (ls.x == 0 ? 1 : ls.x), rt.localScale.y / (ls.y == 0 ? 1 : ls.y), rt.localScale.z / (ls.z == 0 ? 1 : ls.z));
                }
                rt.OnHierarchyChanged();
            }
            if (pos != null) { rt.position = pos.Value; rt.rotation = rot.Value; }
            root.m_activeSelf = srcGo.m_activeSelf;
            foreach (var t in rt.Subtree(x => x.m_gameObject.activeInHierarchy).ToList())
                if (t.m_gameObject.activeInHierarchy) FrameLoop.Activate(t.m_gameObject);
            if (parent != null) FrameLoop.Notify(parent.m_gameObject, "OnTransformChildrenChanged");
            return (Object)map[original];
        }

        static GameObject Build(GameObject src, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.m_name, src.m_transform.GetType());
            go.m_activeSelf = parent == null ? false : src.m_activeSelf;
            go.layer = src.layer;
            go.tag = src.tag;
            map[src] = go;
            map[src.m_transform] = go.m_transform;
            pairs.Add((src.m_transform, go.m_transform));
            if (parent != null) { go.m_transform.m_parent = parent; parent.m_children.Add(go.m_transform); go.m_scene = null; }
            foreach (var c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                var d = (Component)NewInstance(c.GetType());
                d.m_gameObject = go;
                if (c is Behaviour b) ((Behaviour)d).enabled = b.enabled;
                go.m_components.Add(d);
                FrameLoop.Register(d);
                map[c] = d;
                pairs.Add((c, d));
            }
            foreach (var ch in src.m_transform.m_children) Build(ch.m_gameObject, go.m_transform, map, pairs);
            return go;
        }

        static object NewInstance(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }

        static FieldInfo[] CopiedFields(Type type)
        {
            lock (s_fields)
            {
                if (s_fields.TryGetValue(type, out var fs)) return fs;
                var l = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component); t = t.BaseType)
                {
                    if (t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform)) continue;
                    // Every field of the stub namespaces' own types is copied, serialized or not,
                    // since their state sits in plain fields; Unity copies only the serialized
                    // fields of scripts and the native state of built-in components.
                    bool stub = t.Namespace != null && StubNamespaces.Any(n => t.Namespace.StartsWith(n));
                    l.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => stub || Serial.IsSerialized(f)));
                }
                return s_fields[type] = l.ToArray();
            }
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            if (src is Transform st)
            {
                var dt = (Transform)dst;
                dt.localPosition = st.localPosition; dt.localRotation = st.localRotation; dt.localScale = st.localScale;
            }
            foreach (var f in CopiedFields(src.GetType()))
                if (CopyValue(f.GetValue(src), map, depth, out var v)) f.SetValue(dst, v);
        }

        static bool CopyValue(object v, Dictionary<object, object> map, int depth, out object result)
        {
            result = v;
            // Null stays null here, strings and serializable class objects included; for a
            // script's serialized field, Unity's serializer gives the clone an empty string or a
            // new instance instead.
            if (v == null || v is string) return true;
            if (v is Object o) { if (map.TryGetValue(o, out var m)) result = m; return true; }
            if (v is Delegate || depth > 10) return false;
            var t = v.GetType();
            if (t.IsValueType) return true;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) { if (!CopyValue(a.GetValue(i), map, depth + 1, out var x)) return false; na.SetValue(x, i); }
                result = na;
                return true;
            }
            if (!t.IsGenericType && !t.IsSerializable) return false;
            if (v is IDictionary d)
            {
                var nd = (IDictionary)NewInstance(t);
                foreach (DictionaryEntry e in d) { if (!CopyValue(e.Value, map, depth + 1, out var x)) return false; nd[e.Key] = x; }
                result = nd;
                return true;
            }
            if (v is IList l)
            {
                var nl = (IList)NewInstance(t);
                foreach (var e in l) { if (!CopyValue(e, map, depth + 1, out var x)) return false; nl.Add(x); }
                result = nl;
                return true;
            }
            if (!t.IsSerializable || v is IEnumerable) return false;
            // A plain object reached twice is copied once and stays shared in the clone; Unity's
            // serializer gives each such field its own copy unless the field is marked
            // SerializeReference.
            if (map.TryGetValue(v, out var done)) { result = done; return true; }
            var copy = NewInstance(t);
            map[v] = copy;
            CopyFields(v, copy, map, depth + 1);
            result = copy;
            return true;
        }
    }
}
