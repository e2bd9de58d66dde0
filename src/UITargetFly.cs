/*
 * Flies an effect to where its target stood at Init, which must run first; Update returns false
 * once timeLen passes or the target is gone.
 */
using UnityEngine;

public class UITargetFly : FlyBase
{
    private FxSpawnBehaviour fxGo;
    private GameObject targetGo;
    private Vector3 targetPosition;
    private float timeLen;
    private float current;

    public bool Init(FxSpawnBehaviour _effect, GameObject _caster, GameObject _source, GameObject _target, float _timeLen)
    {
        base.Init(_effect, _caster, _source, _target);

        fxGo = _effect;
        targetGo = _target;
        timeLen = _timeLen;
        current = 0f;
        targetPosition = targetGo.transform.position;
        return true;
    }

    public override bool Update()
    {
        if (null == targetGo)
            return false;

        current += Time.deltaTime;
        // Lerping from the current spot by a rising factor lands it exactly when current reaches
        // timeLen.
        fxGo.transform.position = Vector3.Lerp(fxGo.transform.position, targetPosition, current / timeLen);
        return current < timeLen;
    }
}
