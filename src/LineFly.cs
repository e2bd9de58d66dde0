/*
 * Keeps the line renderers of a spawned effect stretched from a source object to a target object.
 * Init requires a target and caches the lines and both transforms. Update sets each line's first
 * two points and returns false, which ends the fly, once the source, target, effect or line list
 * is missing.
 */
using UnityEngine;


public class LineFly : FlyBase
{
    protected LineRenderer[] lineList;
    protected Transform transSource;
    protected Transform transTarget;

    public override bool Init(FxSpawnBehaviour _effect, GameObject _caster, GameObject _source, GameObject _target)
    {
        base.Init(_effect, _caster, _source, _target);

        if (target == null)
        {
            return false;
        }

        if (effect != null)
        {
            lineList = effect.GetComponentsInChildren<LineRenderer>(true);
        }

        if(source != null)
        {
            transSource = source.transform;
        }
        transTarget = target.transform;

        // Drawing here places the lines before the first frame. Its result is ignored, so a null
        // source still lets Init succeed, but the first Update then ends the fly.
        Update();
        return true;
    }

    public override bool Update()
    {
        if (null == transSource ||
            null == transTarget ||
            null == effect ||
            lineList == null)
        {
            return false;
        }

        foreach (var line in this.lineList)
        {
            if (null != line)
            {
                line.SetPosition(0, this.transSource.position);
                line.SetPosition(1, this.transTarget.position);
            }
        }

        return true;
    }
}
