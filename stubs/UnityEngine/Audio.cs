// Stand-in for UnityEngine's audio (UnityEngine.AudioModule, UnityEngine.Audio), written from the callers in src/.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public int samples { get; private set; } = 44100;
        public int frequency { get; private set; } = 44100;
        public int channels { get; private set; } = 1;
        public float length { get { return (float)samples / frequency; } }

        // Resources/AssetBundle placeholder: the length comes from a WAV header when there is one, else 1 s.
        internal static AudioClip FromAsset(string name, byte[] b)
        {
            var clip = new AudioClip();
            if (b == null || b.Length < 44 || System.Text.Encoding.ASCII.GetString(b, 0, 4) != "RIFF") return clip;
            int channels = 0, rate = 0, bits = 0;
            for (int i = 12; i + 8 <= b.Length;)
            {
                string id = System.Text.Encoding.ASCII.GetString(b, i, 4);
                int size = System.BitConverter.ToInt32(b, i + 4);
                if (id == "fmt " && i + 24 <= b.Length)
                {
                    channels = System.BitConverter.ToInt16(b, i + 10);
                    rate = System.BitConverter.ToInt32(b, i + 12);
                    bits = System.BitConverter.ToInt16(b, i + 22);
                }
                else if (id == "data" && channels > 0 && rate > 0 && bits > 0)
                    return Create(name, size / (channels * bits / 8), channels, rate, false);
                i += 8 + size + (size & 1);
            }
            return clip;
        }

        /// <summary>
        /// The stream flag is ignored and no sample data is kept, so a created clip carries only
        /// its length, channels and rate.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }
    }

    // Nothing is heard. A source plays in Time.unscaledTime: a non-looping clip or one-shot stops
    // once its length (over pitch) has passed.
    public class AudioSource : Behaviour
    {
        // Every clip passed to PlayOneShot, in order (stand-in record for tests).
        public readonly List<AudioClip> oneShots = new List<AudioClip>();

        float startedAt, pausedAt, oneShotEnd = float.MinValue;
        bool playing, paused;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        /// <summary>
        /// This value is only stored: no code here starts playback on awake, while Unity plays the
        /// clip then when it is set.
        /// </summary>
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        float Now { get { return Time.unscaledTime; } }
        float Duration { get { return clip != null && pitch != 0f ? clip.length / Mathf.Abs(pitch) : 0f; } }

        public float time
        {
            get
            {
                if (!playing || clip == null) return 0f;
                float t = ((paused ? pausedAt : Now) - startedAt) * Mathf.Abs(pitch);
                return loop && clip.length > 0f ? t % clip.length : Mathf.Min(t, clip.length);
            }
            set { startedAt = (paused ? pausedAt : Now) - (pitch != 0f ? value / Mathf.Abs(pitch) : 0f); }
        }

        public bool isPlaying
        {
            get
            {
                if (paused) return false;
                if (playing && (loop || Now - startedAt < Duration)) return true;
                return Now < oneShotEnd;
            }
        }

        public void Play()
        {
            playing = true;
            paused = false;
            startedAt = Now;
        }
        public void PlayDelayed(float delay)
        {
            Play();
            startedAt += delay;
        }
        public void Stop()
        {
            playing = paused = false;
            oneShotEnd = float.MinValue;
        }
        public void Pause()
        {
            if (paused) return;
            paused = true;
            pausedAt = Now;
        }
        public void UnPause()
        {
            if (!paused) return;
            paused = false;
            float gap = Now - pausedAt;
            startedAt += gap;
            if (oneShotEnd > float.MinValue) oneShotEnd += gap;
        }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip == null) return;
            oneShots.Add(clip);
            oneShotEnd = Mathf.Max(oneShotEnd, Now + (pitch != 0f ? clip.length / Mathf.Abs(pitch) : 0f));
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        /// <summary>
        /// This value is only stored: sources here keep playing while it is set, unlike Unity,
        /// where it pauses the audio system.
        /// </summary>
        public static bool pause { get; set; }
    }
}

namespace UnityEngine.Audio
{
    // Mixer state only: exposed parameters, groups and the current snapshot.
    public class AudioMixer : Object
    {
        // Snapshot and group names of the mixer (stand-in data; Unity reads them from the asset).
        public string[] snapshots = { "Snapshot" };
        public string[] groups = { "Master" };

        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        readonly Dictionary<string, Object> made = new Dictionary<string, Object>();

        // The snapshot last transitioned to (stand-in record for tests).
        public AudioMixerSnapshot currentSnapshot { get; internal set; }
        public float lastTransitionTime { get; internal set; }

        /// <summary>
        /// Any name is accepted and true is returned, while Unity returns false for a parameter the
        /// mixer does not expose.
        /// </summary>
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) { return values.TryGetValue(name, out value); }
        public bool ClearFloat(string name) { return values.Remove(name); }

        T Make<T>(string name) where T : Object, new()
        {
            Object o;
            string key = typeof(T).Name + "/" + name;
            if (!made.TryGetValue(key, out o))
            {
                made[key] = o = new T { name = name };
                var g = o as AudioMixerGroup;
                if (g != null) g.audioMixer = this;
                var s = o as AudioMixerSnapshot;
                if (s != null) s.audioMixer = this;
            }
            return (T)o;
        }

        public AudioMixerSnapshot FindSnapshot(string name)
        {
            return System.Array.IndexOf(snapshots, name) >= 0 ? Make<AudioMixerSnapshot>(name) : null;
        }
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            var found = new List<AudioMixerGroup>();
            foreach (var g in groups)
                if (string.IsNullOrEmpty(subPath) || g.Contains(subPath)) found.Add(Make<AudioMixerGroup>(g));
            return found.ToArray();
        }
        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach)
        {
            int best = 0;
            // The snapshot with the largest weight is taken whole, where Unity blends all of them
            // by weight; on a tie the earlier one is kept.
            for (int i = 1; i < weights.Length; i++) if (weights[i] > weights[best]) best = i;
            if (snapshots.Length > 0) snapshots[best].TransitionTo(timeToReach);
        }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; set; }
    }

    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer { get; internal set; }

        public void TransitionTo(float timeToReach)
        {
            if (audioMixer == null) return;
            audioMixer.currentSnapshot = this;
            audioMixer.lastTransitionTime = timeToReach;
        }
    }
}
