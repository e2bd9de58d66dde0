/*
 * Prepares a pooled effect object for reuse by caching its animators, particle systems and
 * auto-destructing trails, restarting them on spawn and stopping and clearing them on despawn. A
 * static counter hands out the instance ids that FxManager uses as keys. OnDestroy asks FxManager,
 * when one exists, to drop this id unless the object is marked as despawned. The speed and scale
 * setters act only on the cached arrays, so they do nothing until those arrays are collected.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
public class FxSpawnBehaviour : MonoBehaviour
{
    protected Animator[] animators;
    protected ParticleSystem[] particles;
    protected List<TrailRendererAutoDisable> trailRendererAutoDisableControls;

    private uint instanceGUID;

    public uint instanceHandle
    {
        get
        {
            return instanceGUID;
        }
        set
        {
            instanceGUID = value;
        }
    }
    private bool _isDespawn = false;
    void OnDestroy()
    {
        if (_isDespawn == false)
        {
            if (FxManager.Ins != null)
                FxManager.Ins.RemoveFxInstance(instanceHandle);
        }
    }

    private void collectAllResource()
    {
        animators = GetComponentsInChildren<Animator>(true);
        particles = GetComponentsInChildren<ParticleSystem>(true);
        TrailRenderer[] trailRenderers = GetComponentsInChildren<TrailRenderer>(true);
        for (int i = 0; i < trailRenderers.Length; ++i)
        {
            TrailRenderer trailRenderer = trailRenderers[i];
            trailRenderer.Clear();
            if (trailRenderer.autodestruct)
            {
                if (trailRendererAutoDisableControls == null)
                {
                    // Capacity covers only the trails still left to scan, which is the most that
                    // can need a control; for example, with 5 trails and the first autodestruct
                    // trail at index 2, it reserves 3.
                    trailRendererAutoDisableControls = new List<TrailRendererAutoDisable>(trailRenderers.Length - i);
                }

                // Each autodestruct trail gets a TrailRendererAutoDisable control, and
                // DespawnForUse resets these controls.
                TrailRendererAutoDisable control = trailRenderer.gameObject.AddComponent<TrailRendererAutoDisable>();
                trailRendererAutoDisableControls.Add(control);
            }
        }
    }

    void Awake()
    {
        // SpawnForUse has collected already if it ran while this instance was inactive.
        if (animators == null || particles == null)
        {
            collectAllResource();
        }
    }

    /// <summary>
    /// Stops and clears particles and restores the normal play speed, so a reused instance shows
    /// nothing left over from its last use.
    /// </summary>
    public void DespawnForUse()
    {
        SetAnimatorObjectSpd(1f);
        SetParticleSpeed(1f);
        if (particles != null)
        {
            for (int i = 0; i < particles.Length; ++i)
            {
                ParticleSystem particle = particles[i];
                particle.Stop(true);
                particle.Clear(true);
            }
        }

        if (trailRendererAutoDisableControls != null)
        {
            foreach (TrailRendererAutoDisable control in trailRendererAutoDisableControls)
            {
                control.Reset(false);
            }
        }
    }
    /// <summary>
    /// The first id handed out is 1001. Reset puts the counter back to 1000, so ids issued before a
    /// reset can be issued again.
    /// </summary>
    private static uint FX_OBJECT_INSTANCE_ID_BASE = 1000;
    private static uint sFXObjectCurrentInstaceGUID = FX_OBJECT_INSTANCE_ID_BASE;
    public static void Reset()
    {
        sFXObjectCurrentInstaceGUID = FX_OBJECT_INSTANCE_ID_BASE;
    }
    /// <summary>
    /// The pre-increment means the base value itself is never returned, and 0, which FxManager's
    /// callbacks treat as no instance, comes up only if the uint wraps.
    /// </summary>
    public static uint SpawnForUseInstanceGUID()
    {
        return ++sFXObjectCurrentInstaceGUID;
    }

    public void SpawnForUse(uint uid)
    {
        // A uid of 0 draws a fresh id. FxManager passes the id it reserved before an async load,
        // so the spawned object carries the handle that was already returned to the caller.
        if (uid > 0)
        {
            instanceGUID = uid;
        }
        else
        {
            instanceGUID = SpawnForUseInstanceGUID();
        }

        // Logs an error but still builds the cache, so the restart below can run.
        if (animators == null || particles == null)
        {
            Debug.LogErrorFormat("Fx Object[{0}]:{1} [animators or particles] be NULL when SpawnForUse()", instanceGUID, name);
            collectAllResource();
        }

        if (animators != null)
        {
            for (int i = 0; i < animators.Length; ++i)
            {
                // Rebind starts each animator again from its default state, so a reused instance
                // does not resume its last pose.
                animators[i].Rebind();
            }
        }

        if (particles != null)
        {
            for (int i = 0; i < particles.Length; ++i)
            {
                particles[i].Play(true);
            }
        }
    }

    /// <summary>
    /// Sets simulationSpeed on every cached system; DespawnForUse sets it back to 1.
    /// </summary>
    public void SetParticleSpeed(float spdFactor)
    {
        if (particles == null)
        {
            return;
        }

        for (int i = 0; i < particles.Length; ++i)
        {
            ParticleSystem particle = particles[i];
            ParticleSystem.MainModule main = particle.main;
            main.simulationSpeed = spdFactor;
        }
    }

    public void SetAnimatorObjectSpd(float spdFactor)
    {
        if (animators == null)
        {
            return;
        }

        for (int i = 0; i < animators.Length; ++i)
        {
            Animator animator = animators[i];
            animator.speed = spdFactor;
        }
    }

    /// <summary>
    /// Holds the scale already folded into the particle multipliers, so a new scale is applied as a
    /// ratio to it rather than as an absolute value.
    /// </summary>
    float particleScale = 1;
    public void SetParticleScale(float scale)
    {
        if (particles == null)
        {
            return;
        }

        if (Mathf.Abs(particleScale - scale) < 0.01f)
        {
            //没有缩放改变，直接返回
            return;
        }

        scale = Mathf.Max(scale, 0.001f);
        // The clamp keeps this value positive as the next divisor. For example, going from a
        // stored 1 to 2 gives a ratio of 2, which doubles start size, gravity and start speed; a
        // later call with 1 gives 0.5 and undoes that.
        float relativeScale = scale / this.particleScale;

        for (int i = 0; i < particles.Length; ++i)
        {
            ParticleSystem particle = particles[i];
            var main = particle.main;
            main.startSizeMultiplier *= relativeScale;
            main.gravityModifierMultiplier *= relativeScale;
            main.startSpeedMultiplier *= relativeScale;
        }

        particleScale = scale;
    }
}
