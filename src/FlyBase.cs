/*
 * Base for effects that are driven every frame after they are spawned. Init stores the effect,
 * caster, source and target and zeroes the elapsed time, and each subclass's Update reports
 * whether the effect should keep running.
 */
using UnityEngine;


public abstract class FlyBase
{

    protected FxSpawnBehaviour effect;
    protected GameObject caster;
    protected GameObject source;
    protected GameObject target;
    protected float time;
    protected uint instanceId;

    public GameObject Caster
    {
        get { return caster; }
    }

    public GameObject Source
    {
        get { return source; }
    }

    public GameObject Target
    {
        get { return target; }
    }

    public virtual FxSpawnBehaviour Effect
    {
        get{ return effect; }
    }

    /// <summary>
    /// The handle may still be 0 after Init; FxManager's update loop fills it in from its
    /// dictionary key before calling Update.
    /// </summary>
    public uint InstanceHandle
    {
        get
        {
            return instanceId;
        }
        set
        {
            instanceId = value;
        }
    }


    public virtual bool Init(FxSpawnBehaviour _effect, GameObject _caster, GameObject _source, GameObject _target)
    {
        effect = _effect;
        caster = _caster;
        source = _source;
        target = _target;
        time = 0f;
        return true;
    }

    /// <summary>
    /// Returning false makes FxManager remove this entry and despawn its effect.
    /// </summary>
    public abstract bool Update();

}
