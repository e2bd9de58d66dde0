// Stand-in for UnityEngine.Transform (UnityEngine.CoreModule), written from the callers in src/.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        Vector3 m_pos, m_scale = Vector3.one;
        Quaternion m_rot = Quaternion.identity;

        public bool hasChanged { get; set; }
        public Transform parent { get { return m_parent; } set { SetParent(value, true); } }
        public Transform root { get { var t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
        public int childCount => m_children.Count;
        public Transform GetChild(int index) { return m_children[index]; }
        public IEnumerator GetEnumerator() { return m_children.ToArray().GetEnumerator(); }

        internal IEnumerable<Transform> Subtree(Func<Transform, bool> filter = null)
        {
            if (filter != null && !filter(this)) yield break;
            yield return this;
            foreach (var c in m_children.ToArray())
                foreach (var d in c.Subtree(filter)) yield return d;
        }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == this || (p != null && p.IsChildOf(this))) return;
            if (p == m_parent) return;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            var old = m_parent;
            var wasActive = new List<(GameObject, bool)>();
            foreach (var t in Subtree()) wasActive.Add((t.m_gameObject, t.m_gameObject.activeInHierarchy));
            var scene = root.m_gameObject.m_scene;
            if (old != null) old.m_children.Remove(this);
            m_parent = p;
            if (p != null) p.m_children.Add(this);
            else if (!m_gameObject.m_isAsset) m_gameObject.m_scene = scene ?? SceneManagement.SceneManager.ActiveInfo;
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                var ps = p != null ? p.lossyScale : Vector3.one;
                m_scale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            hasChanged = true;
            OnHierarchyChanged();
            FrameLoop.Notify(m_gameObject, "OnTransformParentChanged");
            if (old != null) FrameLoop.Notify(old.m_gameObject, "OnTransformChildrenChanged");
            if (p != null) FrameLoop.Notify(p.m_gameObject, "OnTransformChildrenChanged");
            foreach (var (go, was) in wasActive)
            {
                bool now = go.activeInHierarchy;
                if (was != now) { if (now) FrameLoop.Activate(go); else FrameLoop.Deactivate(go); }
            }
        }
        static float Div(float a, float b) { return b == 0f ? a : a / b; }
        internal virtual void OnHierarchyChanged() { }

        internal void ReplaceWith(Transform nt)
        {
            nt.m_gameObject = m_gameObject;
            nt.m_pos = m_pos; nt.m_rot = m_rot; nt.m_scale = m_scale; nt.m_parent = m_parent;
            nt.m_children.AddRange(m_children);
            foreach (var c in m_children) c.m_parent = nt;
            if (m_parent != null) m_parent.m_children[m_parent.m_children.IndexOf(this)] = nt;
            m_gameObject.m_components[0] = nt;
            m_gameObject.m_transform = nt;
            m_children.Clear();
            m_destroyed = true;
        }

        public Transform Find(string n)
        {
            if (n == null) return null;
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform hit = null;
                foreach (var c in t.m_children) if (c.m_gameObject.m_name == part) { hit = c; break; }
                if (hit == null) return null;
                t = hit;
            }
            return t;
        }
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.m_parent) if (t == p) return true; return false; }
        public void DetachChildren() { foreach (var c in m_children.ToArray()) c.SetParent(null, true); }

        /// <summary>
        /// In this stub a root object always reports index 0, unlike Unity, which gives its place
        /// among the scene's root objects.
        /// </summary>
        public int GetSiblingIndex() { return m_parent != null ? m_parent.m_children.IndexOf(this) : 0; }
        public void SetSiblingIndex(int index)
        {
            // In this stub a root object is left where it is and no message is sent, whereas Unity
            // moves it among the scene's root objects.
            if (m_parent == null) return;
            var l = m_parent.m_children;
            l.Remove(this);
            l.Insert(Math.Max(0, Math.Min(index, l.Count)), this);
            FrameLoop.Notify(m_parent.m_gameObject, "OnTransformChildrenChanged");
        }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        public Vector3 localPosition { get { return m_pos; } set { m_pos = value; hasChanged = true; } }
        public Quaternion localRotation { get { return m_rot; } set { m_rot = value; hasChanged = true; } }
        public Vector3 localScale { get { return m_scale; } set { m_scale = value; hasChanged = true; } }
        public Vector3 localEulerAngles { get { return m_rot.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
        public Vector3 position
        {
            get { return m_parent == null ? m_pos : m_parent.TransformPoint(m_pos); }
            set { localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return m_parent == null ? m_rot : m_parent.rotation * m_rot; }
            set { localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 lossyScale => m_parent == null ? m_scale : Vector3.Scale(m_parent.lossyScale, m_scale);
        public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
        public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }

        public Matrix4x4 localToWorldMatrix
        {
            get { var m = Matrix4x4.TRS(m_pos, m_rot, m_scale); return m_parent == null ? m : m_parent.localToWorldMatrix * m; }
        }
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = m_pos + m_rot * Vector3.Scale(m_scale, p);
            return m_parent == null ? v : m_parent.TransformPoint(v);
        }
        public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var v = (m_parent == null ? p : m_parent.InverseTransformPoint(p)) - m_pos;
            v = Quaternion.Inverse(m_rot) * v;
            return new Vector3(Div(v.x, m_scale.x), Div(v.y, m_scale.y), Div(v.z, m_scale.z));
        }
        public Vector3 InverseTransformPoint(float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }
        public Vector3 TransformVector(Vector3 v)
        {
            v = m_rot * Vector3.Scale(m_scale, v);
            return m_parent == null ? v : m_parent.TransformVector(v);
        }
        public Vector3 InverseTransformVector(Vector3 v)
        {
            if (m_parent != null) v = m_parent.InverseTransformVector(v);
            v = Quaternion.Inverse(m_rot) * v;
            return new Vector3(Div(v.x, m_scale.x), Div(v.y, m_scale.y), Div(v.z, m_scale.z));
        }
        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
        public Vector3 TransformDirection(float x, float y, float z) { return TransformDirection(new Vector3(x, y, z)); }
        public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }

        public void Translate(Vector3 translation) { Translate(translation, Space.Self); }
        public void Translate(Vector3 translation, Space relativeTo) { position += relativeTo == Space.Self ? TransformDirection(translation) : translation; }
        public void Translate(float x, float y, float z, Space relativeTo = Space.Self) { Translate(new Vector3(x, y, z), relativeTo); }
        public void Translate(Vector3 translation, Transform relativeTo) { position += relativeTo != null ? relativeTo.TransformDirection(translation) : translation; }

        public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }
        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = m_rot * q;
            else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) { Rotate(new Vector3(x, y, z), relativeTo); }
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) localRotation = m_rot * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
        public void LookAt(Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }
        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var d = worldPosition - position;
            if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, worldUp);
        }
    }
}
