// Stand-in for UnityEngine's ParticleSystem (UnityEngine.ParticleSystemModule), written from the callers in src/.
namespace UnityEngine
{
    // No particles are simulated; the play state and the main module settings are kept.
    public class ParticleSystem : Component
    {
        float simulationSpeed = 1f, startSizeMultiplier = 1f, gravityModifierMultiplier, startSpeedMultiplier = 5f;

        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        public bool isStopped { get { return !isPlaying && !isPaused; } }
        public MainModule main { get { return new MainModule(this); } }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float simulationSpeed { get { return ps.simulationSpeed; } set { ps.simulationSpeed = value; } }
            public float startSizeMultiplier { get { return ps.startSizeMultiplier; } set { ps.startSizeMultiplier = value; } }
            public float gravityModifierMultiplier { get { return ps.gravityModifierMultiplier; } set { ps.gravityModifierMultiplier = value; } }
            public float startSpeedMultiplier { get { return ps.startSpeedMultiplier; } set { ps.startSpeedMultiplier = value; } }
        }

        ParticleSystem[] Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }
        public void Play(bool withChildren = true)
        {
            foreach (var ps in Systems(withChildren)) { ps.isPlaying = true; ps.isPaused = false; }
        }
        public void Pause(bool withChildren = true)
        {
            foreach (var ps in Systems(withChildren)) if (ps.isPlaying) { ps.isPlaying = false; ps.isPaused = true; }
        }
        public void Stop(bool withChildren = true)
        {
            foreach (var ps in Systems(withChildren)) { ps.isPlaying = false; ps.isPaused = false; }
        }
        /// <summary>
        /// Nothing is cleared here because no particles exist; Unity's Clear removes the live
        /// particles of the system and, by default, of its children.
        /// </summary>
        public void Clear(bool withChildren = true) { }
    }

    public class ParticleSystemRenderer : Renderer { }
    public class ParticleRenderer : Renderer { }
}
