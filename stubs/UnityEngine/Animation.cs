// Stand-in for UnityEngine's Animator and legacy Animation (UnityEngine.AnimationModule), written from the callers in src/.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        // The state names of the controller (stand-in data: a .controller asset is a text file, one state name a line).
        public string[] states = new string[0];

        internal static RuntimeAnimatorController FromAsset(string name, byte[] bytes)
        {
            return new RuntimeAnimatorController { states = Lines(bytes) };
        }
        internal static string[] Lines(byte[] bytes)
        {
            var text = bytes == null ? "" : Encoding.UTF8.GetString(bytes);
            return text.Split(new[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
        }
    }

    public class AnimationClip : Object
    {
        /// <summary>
        /// Unity derives a clip's length from its keyframes and doesn't let it be set; here a clip
        /// lasts one second unless set.
        /// </summary>
        public float length { get; set; } = 1f;
    }

    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }

    public struct AnimatorStateInfo
    {
        internal string name;
        public int shortNameHash { get { return Animator.StringToHash(name ?? ""); } }
        public int fullPathHash { get { return Animator.StringToHash("Base Layer." + name); } }
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public bool IsName(string name)
        {
            return this.name != null && (name == this.name || name == "Base Layer." + this.name);
        }
    }

    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    // No poses are computed. The current state, its time and the parameters are kept; the state
    // time advances with Time.time times speed (or with Update(deltaTime)).
    public class Animator : Behaviour
    {
        // Known state names besides the controller's (stand-in data; the first one is the default state).
        public string[] states = new string[0];
        // The seconds every state lasts (stand-in data).
        public float stateLength = 1f;
        // Behaviours told when the state changes (stand-in data; Unity takes them from the controller).
        public StateMachineBehaviour[] behaviours = new StateMachineBehaviour[0];

        readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        string current;
        float elapsed, lastTime = -1f;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        float rate = 1f;
        public float speed { get { return rate; } set { Advance(); rate = value; } }
        public AnimatorCullingMode cullingMode { get; set; }

        public static int StringToHash(string name)
        {
            return (int)Crc32.Of(Encoding.UTF8.GetBytes(name));
        }

        IEnumerable<string> Known()
        {
            foreach (var s in states) yield return s;
            if (runtimeAnimatorController != null) foreach (var s in runtimeAnimatorController.states) yield return s;
        }
        string StateOf(int hash)
        {
            foreach (var s in Known())
                if (StringToHash(s) == hash || StringToHash("Base Layer." + s) == hash) return s;
            return null;
        }

        /// <summary>
        /// Unity's Animator has as many layers as its controller, but this stub knows only layer 0,
        /// so any other layer gives false.
        /// </summary>
        public bool HasState(int layerIndex, int stateID) { return layerIndex == 0 && StateOf(stateID) != null; }

        void Advance()
        {
            float now = Time.time;
            if (lastTime >= 0f && enabled) elapsed += (now - lastTime) * rate;
            lastTime = now;
            if (current == null) foreach (var s in Known()) { current = s; break; }
        }
        public void Update(float deltaTime)
        {
            Advance();
            elapsed += deltaTime * rate;
        }

        AnimatorStateInfo Info()
        {
            return new AnimatorStateInfo { name = current, length = stateLength, normalizedTime = stateLength > 0f ? elapsed / stateLength : 0f };
        }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Advance();
            return Info();
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Play(StringToHash(stateName), layer, normalizedTime);
        }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Advance();
            string next = StateOf(stateNameHash);
            if (next == null)
            {
                Debug.LogWarning("Animator.GotoState: State could not be found");
                return;
            }
            if (next == current && float.IsNegativeInfinity(normalizedTime)) return;
            // Unity applies Play at the next animator update, so right after Play it still reports
            // the old state; here the state changes at once, and the behaviours' OnStateExit and
            // OnStateEnter run inside this call.
            Enter(next, float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime);
        }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity)
        {
            // Unity blends into the new state over normalizedTransitionDuration; this stub ignores
            // that duration and switches at once, as Play does.
            Play(stateName, layer, normalizedTimeOffset);
        }

        void Enter(string state, float normalizedTime)
        {
            if (current != null) foreach (var b in behaviours) b.OnStateExit(this, Info(), 0);
            current = state;
            elapsed = normalizedTime * stateLength;
            foreach (var b in behaviours) b.OnStateEnter(this, Info(), 0);
        }

        public void Rebind()
        {
            parameters.Clear();
            current = null;
            elapsed = 0f;
            lastTime = -1f;
        }

        /// <summary>
        /// Unity logs a warning when a parameter does not exist or has another type; here such a
        /// read gives the type's default, with no message.
        /// </summary>
        T Get<T>(int id) { object v; return parameters.TryGetValue(id, out v) && v is T ? (T)v : default(T); }
        public void SetFloat(int id, float value) { parameters[id] = value; }
        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public float GetFloat(int id) { return Get<float>(id); }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public void SetBool(string name, bool value) { parameters[StringToHash(name)] = value; }
        public bool GetBool(string name) { return Get<bool>(StringToHash(name)); }
        public void SetInteger(string name, int value) { parameters[StringToHash(name)] = value; }
        public int GetInteger(string name) { return Get<int>(StringToHash(name)); }
        /// <summary>
        /// Unity resets a trigger when a transition consumes it; here it stays true until
        /// ResetTrigger or Rebind.
        /// </summary>
        public void SetTrigger(string name) { parameters[StringToHash(name)] = true; }
        public void ResetTrigger(string name) { parameters.Remove(StringToHash(name)); }
    }

    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
    public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public class AnimationState
    {
        internal float startTime;
        internal bool playing;
        public string name { get; internal set; }
        public AnimationClip clip { get; internal set; }
        public float speed { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
        public float length { get { return clip != null ? clip.length : 0f; } }
        public float time { get { return playing ? (Time.time - startTime) * speed : 0f; } }
        internal bool running
        {
            get { return playing && (wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || wrapMode == WrapMode.ClampForever || time < length); }
        }
    }

    // Legacy animation: clips play by name and stop once their length has passed in Time.time,
    // unless they wrap.
    public class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationState> clips = new Dictionary<string, AnimationState>();
        public AnimationClip clip { get; set; }
        public WrapMode wrapMode { get; set; }

        public AnimationState this[string name]
        {
            get
            {
                AnimationState s;
                if (!clips.TryGetValue(name, out s) && clip != null && clip.name == name) AddClip(clip, name);
                return clips.TryGetValue(name, out s) ? s : null;
            }
        }
        public void AddClip(AnimationClip clip, string newName)
        {
            clips[newName] = new AnimationState { name = newName, clip = clip, wrapMode = wrapMode };
        }

        public bool Play(PlayMode mode = PlayMode.StopSameLayer)
        {
            return clip != null && Play(clip.name, mode);
        }
        public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
        {
            AnimationState s = this[animation];
            if (s == null) return false;
            // Unity's StopSameLayer stops only the clips on the same layer; this stub ignores the
            // mode and stops every clip.
            Stop();
            s.playing = true;
            s.startTime = Time.time;
            return true;
        }
        public void Stop()
        {
            foreach (var s in clips.Values) s.playing = false;
        }
        public bool isPlaying
        {
            get { foreach (var s in clips.Values) if (s.running) return true; return false; }
        }
        public bool IsPlaying(string name)
        {
            AnimationState s;
            return clips.TryGetValue(name, out s) && s.running;
        }
    }
}
