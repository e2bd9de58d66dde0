// Stand-in for Unity's player loop (messages, coroutines, Invoke, deferred Destroy), Time and the yield instructions (UnityEngine.CoreModule).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class FrameLoop
    {
        public const float DefaultDeltaTime = 1f / 30f;
        static readonly List<Component> s_components = new List<Component>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<Inv> s_invokes = new List<Inv>();
        static readonly List<(Object obj, float at)> s_destroyQueue = new List<(Object, float)>();
        internal static readonly List<AsyncOperation> s_ops = new List<AsyncOperation>();
        static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();
        static readonly string[] FrameMessages = { "Start", "Update", "LateUpdate", "FixedUpdate", "OnGUI" };

        class Inv { public MonoBehaviour b; public string name; public float at, rate; }

        public static void Step() { Step(DefaultDeltaTime); }
        public static void Step(float deltaTime)
        {
            Time.Advance(deltaTime);
            foreach (var op in s_ops.ToArray())
            {
                bool done;
                try { done = op.m_poll == null || op.m_poll(); } catch (Exception e) { Debug.LogException(e); done = true; }
                if (done) op.Finish();
            }
            var comps = s_components.ToArray();
            // FixedUpdate runs exactly once per Step, whatever fixedDeltaTime, timeScale or
            // deltaTime are, and Time.deltaTime is not switched to fixedDeltaTime inside it. Unity
            // runs FixedUpdate zero or more times a frame to keep a fixed rate and reports
            // fixedDeltaTime there.
            Each(comps, "FixedUpdate", true);
            Resume(2);
            // Start comes after this Step's FixedUpdate pass, so a new component gets no
            // FixedUpdate on its first Step, whereas Unity calls Start before the first
            // FixedUpdate.
            foreach (var c in comps)
                if (c.m_onEnabled && !c.m_started && !c.m_destroyed)
                {
                    c.m_started = true;
                    var m = FindMethod(c.GetType(), "Start", 0);
                    if (m == null) continue;
                    try
                    {
                        var r = m.Invoke(c, null);
                        if (r is IEnumerator e && c is MonoBehaviour mb) StartCoroutine(mb, e, null);
                    }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                }
            Each(comps, "Update", true);
            foreach (var inv in s_invokes.ToArray())
            {
                if (inv.at > Time.time || !s_invokes.Contains(inv)) continue;
                if (inv.b.m_destroyed) { s_invokes.Remove(inv); continue; }
                if (inv.rate > 0f) inv.at += inv.rate; else s_invokes.Remove(inv);
                Call(inv.b, inv.name);
            }
            Resume(0);
            Each(comps, "LateUpdate", true);
            // OnGUI is called once per Step. Unity calls it once per GUI event, which means
            // several times a frame (at least layout and repaint).
            Each(comps, "OnGUI", true);
            Resume(1);
            foreach (var d in s_destroyQueue.ToArray())
                if (d.at <= Time.time) { s_destroyQueue.Remove(d); DestroyNow(d.obj); }
            GameObject.s_all.RemoveAll(g => g.m_destroyed);
            Input.EndFrame();
        }

        public static void Reset()
        {
            foreach (var go in GameObject.s_all.ToArray()) if (go.m_transform.m_parent == null) DestroyNow(go);
            GameObject.s_all.Clear();
            s_components.Clear(); s_coroutines.Clear(); s_invokes.Clear(); s_destroyQueue.Clear(); s_ops.Clear();
            Time.Reset();
            SceneManagement.SceneManager.Reset();
            Resources.Reset();
            AssetBundle.UnloadAllAssetBundles(true);
        }

        static void Each(Component[] comps, string msg, bool needStarted)
        {
            foreach (var c in comps)
                if (c.m_onEnabled && !c.m_destroyed && (c.m_started || !needStarted)) Call(c, msg);
        }

        internal static MethodInfo FindMethod(Type type, string name, int argc)
        {
            var key = (type, name, argc);
            if (s_methods.TryGetValue(key, out var mi)) return mi;
            for (var t = type; t != null && mi == null && t != typeof(Component); t = t.BaseType)
                mi = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argc && !m.IsGenericMethodDefinition);
            return s_methods[key] = mi;
        }

        internal static bool Call(object target, string name)
        {
            var m = FindMethod(target.GetType(), name, 0);
            if (m == null) return false;
            try { m.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return true;
        }

        internal static bool Send(object target, string name, object value)
        {
            var m1 = FindMethod(target.GetType(), name, 1);
            var m0 = FindMethod(target.GetType(), name, 0);
            if (m1 == null && m0 == null) return false;
            try
            {
                if (m1 != null && (value != null || m0 == null)) m1.Invoke(target, new[] { value });
                else m0.Invoke(target, null);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return true;
        }

        internal static void Notify(GameObject go, string msg)
        {
            foreach (var c in go.m_components.ToArray()) if (!c.m_destroyed) Call(c, msg);
        }

        internal static void Register(Component c)
        {
            if (FrameMessages.Any(m => FindMethod(c.GetType(), m, 0) != null)) s_components.Add(c);
        }

        internal static void Activate(GameObject go)
        {
            foreach (var c in go.m_components.ToArray()) Activate(c);
        }
        internal static void Activate(Component c)
        {
            if (c.m_destroyed) return;
            if (!c.m_awoken) { c.m_awoken = true; Call(c, "Awake"); }
            if (!c.m_destroyed && !c.m_onEnabled && c.IsEnabled && c.m_gameObject.activeInHierarchy)
            {
                c.m_onEnabled = true;
                Call(c, "OnEnable");
            }
        }
        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.m_components.ToArray())
            {
                if (c.m_onEnabled) { c.m_onEnabled = false; Call(c, "OnDisable"); }
                if (c is MonoBehaviour mb) StopCoroutines(mb, co => true);
            }
        }
        internal static void SetEnabledState(Behaviour b, bool on)
        {
            if (on) Activate(b);
            else if (b.m_onEnabled) { b.m_onEnabled = false; Call(b, "OnDisable"); }
        }

        internal static void QueueDestroy(Object obj, float t) { s_destroyQueue.Add((obj, Time.time + t)); }
        internal static void DestroyNow(Object o)
        {
            if (ReferenceEquals(o, null) || o.m_destroyed) return;
            if (o is GameObject go)
            {
                var nodes = go.m_transform.Subtree().Select(t => t.m_gameObject).ToList();
                foreach (var n in nodes)
                    foreach (var c in n.m_components.ToArray())
                        if (c.m_onEnabled) { c.m_onEnabled = false; Call(c, "OnDisable"); }
                foreach (var n in nodes)
                    foreach (var c in n.m_components.ToArray())
                        if (c.m_awoken && !c.m_destroyed) Call(c, "OnDestroy");
                var p = go.m_transform.m_parent;
                if (p != null)
                {
                    p.m_children.Remove(go.m_transform);
                    go.m_transform.m_parent = null;
                    if (!p.m_destroyed) Notify(p.m_gameObject, "OnTransformChildrenChanged");
                }
                foreach (var n in nodes)
                {
                    n.m_destroyed = true;
                    foreach (var c in n.m_components) { c.m_destroyed = true; Forget(c); }
                }
            }
            else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (o is Component c)
            {
                if (c.m_onEnabled) { c.m_onEnabled = false; Call(c, "OnDisable"); }
                if (c.m_awoken) Call(c, "OnDestroy");
                c.m_gameObject?.m_components.Remove(c);
                c.m_destroyed = true;
                Forget(c);
            }
            else o.m_destroyed = true;
        }
        static void Forget(Component c)
        {
            s_components.Remove(c);
            if (c is MonoBehaviour mb) { StopCoroutines(mb, co => true); s_invokes.RemoveAll(i => i.b == mb); }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            if (owner.m_gameObject == null || !owner.m_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { m_owner = owner, m_routine = routine, m_method = method };
            s_coroutines.Add(co);
            Run(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var co in s_coroutines.ToArray())
                if (co.m_owner == owner && which(co)) { co.m_done = true; s_coroutines.Remove(co); }
        }

        static void Run(Coroutine co)
        {
            while (true)
            {
                bool more;
                try { more = co.m_routine.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; }
                if (co.m_done) return;
                if (!more)
                {
                    co.m_done = true;
                    s_coroutines.Remove(co);
                    foreach (var w in co.m_waiters) if (!w.m_done && !w.m_owner.m_destroyed) Run(w);
                    return;
                }
                var y = co.m_routine.Current;
                co.m_frame = Time.frameCount;
                co.m_wait = y;
                if (y is IEnumerator ie && !(y is CustomYieldInstruction))
                {
                    var child = StartCoroutine(co.m_owner, ie, null);
                    if (child == null || child.m_done) continue;
                    child.m_waiters.Add(co);
                    co.m_wait = child;
                }
                else if (y is Coroutine c2)
                {
                    if (c2.m_done) continue;
                    c2.m_waiters.Add(co);
                }
                else if (y is WaitForSeconds ws) co.m_until = Time.time + ws.m_Seconds;
                return;
            }
        }

        // phase 0: after Update; 1: end of frame; 2: fixed update
        static void Resume(int phase)
        {
            foreach (var co in s_coroutines.ToArray())
            {
                if (co.m_done) continue;
                if (co.m_owner.m_destroyed || !co.m_owner.m_gameObject.activeInHierarchy) { co.m_done = true; s_coroutines.Remove(co); continue; }
                var w = co.m_wait;
                int p = w is WaitForEndOfFrame ? 1 : w is WaitForFixedUpdate ? 2 : 0;
                if (p != phase || (phase != 1 && co.m_frame >= Time.frameCount)) continue;
                bool ready = w switch
                {
                    WaitForSeconds _ => Time.time >= co.m_until,
                    Coroutine c => c.m_done,
                    CustomYieldInstruction cy => !cy.keepWaiting,
                    AsyncOperation op => op.isDone,
                    _ => true,
                };
                if (ready) Run(co);
            }
        }

        internal static void AddInvoke(MonoBehaviour b, string name, float time, float rate)
        {
            s_invokes.Add(new Inv { b = b, name = name, at = Time.time + time, rate = rate });
        }
        internal static void CancelInvoke(MonoBehaviour b, string name) { s_invokes.RemoveAll(i => i.b == b && (name == null || i.name == name)); }
        internal static bool IsInvoking(MonoBehaviour b, string name) { return s_invokes.Any(i => i.b == b && (name == null || i.name == name)); }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// This sums the Step deltas, so it only moves when Step is called. In Unity,
        /// realtimeSinceStartup reads the wall clock and advances between frames too.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeSinceLevelLoad => time - s_levelLoad;
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        static float s_levelLoad;

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            // deltaTime is not clamped here. Unity caps it at Time.maximumDeltaTime.
            deltaTime = dt * timeScale;
            time += deltaTime;
        }
        internal static void LevelLoaded() { s_levelLoad = time; }
        internal static void Reset() { time = deltaTime = unscaledTime = unscaledDeltaTime = s_levelLoad = 0f; frameCount = 0; timeScale = 1f; }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
        internal string m_method;
        internal object m_wait;
        internal int m_frame;
        internal float m_until;
        internal bool m_done;
        internal readonly List<Coroutine> m_waiters = new List<Coroutine>();
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_until < 0f) m_until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < m_until) return true;
                m_until = -1f;
                return false;
            }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_done;
        internal float m_progress;
        internal Func<bool> m_poll;
        Action<AsyncOperation> m_completed;

        public bool isDone => m_done;
        public float progress => m_done ? 1f : m_progress;
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed
        {
            add { if (m_done) value(this); else m_completed += value; }
            remove { m_completed -= value; }
        }

        // Finishes the operation on the first frame where finished() returns true (null: next frame).
        internal void Poll(Func<bool> finished)
        {
            m_poll = finished;
            FrameLoop.s_ops.Add(this);
        }
        internal void Finish()
        {
            FrameLoop.s_ops.Remove(this);
            if (m_done) return;
            m_done = true;
            try { m_completed?.Invoke(this); } catch (Exception e) { Debug.LogException(e); }
        }
    }
}
