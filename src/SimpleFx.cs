/*
 * Effect that stays alive for a set time: Update returns true until time seconds after Init, and
 * always when time is zero.
 */
using UnityEngine;

public class SimpleFx : FlyBase
{
    protected float castTime;

    public void Init(FxSpawnBehaviour _effect, GameObject _caster, float _timeLen)
    {
        // Real time ignores Time.timeScale, so the lifetime counts on even while game time is
        // slowed or paused.
        castTime = Time.realtimeSinceStartup;
        time = _timeLen;
        caster = _caster;
        effect = _effect;
    }

    public override bool Update()
    {
        if (time == 0.0f)
        {
            return true;
        }
        return Time.realtimeSinceStartup <= castTime + time;
    }


}
