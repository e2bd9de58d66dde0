// Stand-in for UnityEngine.GameObject (UnityEngine.CoreModule), written from the callers in src/.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_all = new List<GameObject>();
        internal static bool s_buildingAsset;
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true, m_isAsset;
        internal SceneInfo m_scene;
        string m_tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            m_name = name;
            m_isAsset = s_buildingAsset;
            if (!m_isAsset) { m_scene = SceneManager.ActiveInfo; s_all.Add(this); }
            var tt = components?.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            m_transform = (Transform)Activator.CreateInstance(tt, true);
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            if (components != null)
                foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform => m_transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is kept. Unity only accepts layers 0 to 31 and logs an error for others.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted and null becomes "Untagged". Unity rejects a tag that is not
        /// defined in the Tag Manager with an error.
        /// </summary>
        public string tag { get { return m_tag; } set { m_tag = value ?? "Untagged"; } }
        public bool CompareTag(string tag) { return m_tag == tag; }
        public Scene scene => new Scene(m_transform.root.gameObject.m_scene);
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy => m_activeSelf && !m_isAsset && !m_destroyed && (m_transform.m_parent == null || m_transform.m_parent.m_gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            var nodes = new List<(GameObject go, bool was)>();
            foreach (var t in m_transform.Subtree()) nodes.Add((t.m_gameObject, t.m_gameObject.activeInHierarchy));
            m_activeSelf = value;
            foreach (var (go, was) in nodes)
            {
                bool now = go.activeInHierarchy;
                if (was == now) continue;
                if (now) FrameLoop.Activate(go); else FrameLoop.Deactivate(go);
            }
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (rt != null && !rt.IsAbstract && GetComponent(rt) == null) AddComponent(rt);
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(m_transform)) return m_transform;
                var nt = (Transform)Activator.CreateInstance(type, true);
                m_transform.ReplaceWith(nt);
                return nt;
            }
            // No [DisallowMultipleComponent] check is made, so a second component of such a type
            // is still added, unlike Unity, which refuses to add it.
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = this;
            m_components.Add(c);
            if (!m_isAsset) FrameLoop.Register(c);
            if (activeInHierarchy) FrameLoop.Activate(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_components) if (c is T t && !c.m_destroyed) return t;
            return default(T);
        }
        public Component GetComponent(Type type)
        {
            foreach (var c in m_components) if (type.IsInstanceOfType(c) && !c.m_destroyed) return c;
            return null;
        }
        public Component GetComponent(string type) { var t = TypeFinder.Find(type); return t == null ? null : GetComponent(t); }
        public T[] GetComponents<T>() { var l = new List<T>(); GetComponents(l); return l.ToArray(); }
        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (var c in m_components) if (c is T t && !c.m_destroyed) results.Add(t);
        }
        public Component[] GetComponents(Type type) { return m_components.Where(c => type.IsInstanceOfType(c) && !c.m_destroyed).ToArray(); }

        IEnumerable<Component> InChildren(bool includeInactive)
        {
            foreach (var t in m_transform.Subtree(includeInactive ? null : (Func<Transform, bool>)(x => x.m_gameObject.activeInHierarchy)))
                foreach (var c in t.m_gameObject.m_components.ToArray()) if (!c.m_destroyed) yield return c;
        }
        IEnumerable<Component> InParent(bool includeInactive)
        {
            for (var t = m_transform; t != null; t = t.m_parent)
                if (includeInactive || t.m_gameObject.activeInHierarchy)
                    foreach (var c in t.m_gameObject.m_components.ToArray()) if (!c.m_destroyed) yield return c;
        }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return InChildren(includeInactive).OfType<T>().FirstOrDefault(); }
        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
        public Component GetComponentInChildren(Type type, bool includeInactive) { return InChildren(includeInactive).FirstOrDefault(type.IsInstanceOfType); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return InChildren(includeInactive).OfType<T>().ToArray(); }
        public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(InChildren(includeInactive).OfType<T>()); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return InChildren(includeInactive).Where(type.IsInstanceOfType).ToArray(); }
        public T GetComponentInParent<T>() { return InParent(false).OfType<T>().FirstOrDefault(); }
        public Component GetComponentInParent(Type type) { return InParent(false).FirstOrDefault(type.IsInstanceOfType); }
        public T[] GetComponentsInParent<T>(bool includeInactive = false) { return InParent(includeInactive).OfType<T>().ToArray(); }
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false) { return InParent(includeInactive).Where(type.IsInstanceOfType).ToArray(); }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { Deliver(new[] { this }, methodName, value, options); }
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            var l = new List<GameObject>();
            for (var t = m_transform; t != null; t = t.m_parent) l.Add(t.m_gameObject);
            Deliver(l, methodName, value, options);
        }
        public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            Deliver(m_transform.Subtree(x => x.m_gameObject.activeInHierarchy).Select(t => t.m_gameObject).ToList(), methodName, parameter, options);
        }
        static void Deliver(IEnumerable<GameObject> targets, string methodName, object value, SendMessageOptions options)
        {
            bool any = false;
            foreach (var go in targets)
                if (go.activeInHierarchy)
                    foreach (var c in go.m_components.ToArray())
                        if (!c.m_destroyed && FrameLoop.Send(c, methodName, value)) any = true;
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool rooted = name.StartsWith("/");
            var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
            foreach (var root in SceneManager.AllRoots())
            {
                foreach (var t in rooted ? new[] { root.m_transform } : root.m_transform.Subtree())
                {
                    if (t.m_gameObject.m_name != parts[0] || !t.m_gameObject.activeInHierarchy) continue;
                    var hit = parts.Length == 1 ? t : t.Find(parts[1]);
                    if (hit != null && hit.m_gameObject.activeInHierarchy) return hit.m_gameObject;
                }
            }
            return null;
        }
        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
        public static GameObject[] FindGameObjectsWithTag(string tag) { return s_all.Where(g => g.m_tag == tag && g.activeInHierarchy).ToArray(); }
    }
}
