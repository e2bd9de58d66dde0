/*
 * Moves an effect from its source to a target over a fixed time, following a moving target unless
 * told not to. Progress eases by a squashed acceleration factor and can bend upward into a
 * parabola. With keepLookForward off, the effect adopts the target's rotation once it arrives.
 */
using UnityEngine;

public class RigidFly : FlyBase
{
    protected Vector3 startPos;
    protected Vector3 targetPos;

    protected Transform transTarget;

    protected bool staticTarget;
    protected bool keepLookForward;

    protected float timeLen;
    protected float parabolaHeight;

    protected float velocityStart;  // 速度衰减比 起始速度相对于平均速度的系数
    protected float acceleration;   // 速度衰减比 能量衰减的线性系数，也称速度的变化量除以时间

    protected Quaternion sourceBeginQuaternion;
    protected bool rotationOffsetSaved;

    public bool Init(FxSpawnBehaviour _effect, GameObject _caster, GameObject _source, GameObject _target, Vector3 _targetPosition, bool _staticTarget, float _timeLen, float _parabolaHeight, bool _keepLookForward, float _acceleration)
    {
        base.Init(_effect, _caster, _source, _target);

        if (null != source)
        {
            startPos = source.transform.position;
        }

        if (null != target)
        {
            transTarget = target.transform;
            targetPos = transTarget.position;
        }
        else
        {
            targetPos = _targetPosition;
        }

        staticTarget = _staticTarget;

        if (null != effect)
            effect.transform.LookAt(targetPos);

        timeLen = _timeLen;
        parabolaHeight = _parabolaHeight;
        keepLookForward = _keepLookForward;

        // Squashes any input into -2..2 via 4/pi times atan; velocityStart makes progress exactly
        // 1 at the end. Example: input 1 gives acceleration 1 and velocityStart 0.5, so at half
        // time progress is 0.125 plus 0.25, which is 0.375.
        acceleration = 2.0f * Mathf.Atan(_acceleration) * 2.0f / Mathf.PI;
        velocityStart = 1.0f - (acceleration * 0.5f);

        rotationOffsetSaved = false;
        // Places the effect on its first frame right away.
        Update();
        return true;
    }

    public override bool Update()

    {
        if (null == effect)
            return false;

        time += Time.deltaTime;
        if (!staticTarget && null != transTarget)
        {
            targetPos = transTarget.position;
        }

        float uniformValue = Mathf.Clamp01(time / timeLen);
        float valueSquare = acceleration * uniformValue * uniformValue * 0.5f + velocityStart * uniformValue;
        Vector3 pos = Vector3.Lerp(startPos, targetPos, valueSquare);
        if (parabolaHeight > 0)
        {
            float parabolaValue = Mathf.Lerp(-1f, 1f, valueSquare);
            // Adds height times (1 - p squared), which is zero at both ends and reaches the full
            // height at half progress.
            pos.y = pos.y + parabolaHeight * (1 - parabolaValue * parabolaValue);
        }
        if (keepLookForward)
        {
            effect.transform.LookAt(pos);
        }

        effect.transform.position = pos;

        if (!keepLookForward)
        {
            //方向始终同步于target，用于武器飞行
            if (uniformValue >= 1.0f && null != transTarget)
            {
                // The first arrival frame stores the rotation offset from the target; later frames
                // apply target rotation times that offset.
                if (!rotationOffsetSaved)
                {
                    //计算初始的方向变换矩阵
                    Quaternion sourceQuaternion = effect.transform.rotation;
                    sourceBeginQuaternion = BaseHelper.Inv(BaseHelper.Inv(sourceQuaternion) * transTarget.rotation);
                    rotationOffsetSaved = true;
                }
                else
                {
                    effect.transform.rotation = transTarget.rotation * sourceBeginQuaternion;
                }
            }
        }

        return true;
    }
}
