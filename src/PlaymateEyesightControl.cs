/*
 * Drives two float parameters of the attached Animator so a character's gaze eases toward a
 * viewport point, holds there, then eases back to centre. EyeSightFocus maps the point into a
 * range of roughly -1 to 1 around a reference transform and starts the FadeTo stage. LateUpdate
 * then counts down each stage's time, interpolating along a sine ease-out, and steps through
 * FadeTo, Keep, Reset and Idle. changeStage sets each stage's duration and start value and writes
 * the current value to the Animator. The parameter ids are static, so the names from the last
 * instance to run Awake apply to every instance.
 */
using UnityEngine;

public class PlaymateEyesightControl : MonoBehaviour
{
    private enum EyesightMoveStage
    {
        Idle,
        FadeTo,
        Keep,
        Reset
    }

    public string X_ParamName = "lookat_x";
    public string Y_ParamName = "lookat_y";
    public float fadeToDuration = 0.3f;
    public float keepDuration = 0.5f;
    public float resetDuration = 0.2f;
    public Transform ReferencePoint;
    public bool motionRangeFix = true;

    private static int x_paramId = 0;
    private static int y_paramId;

    /// <summary>
    /// Defaults to Idle, the first enum member, so LateUpdate does nothing until EyeSightFocus is
    /// called.
    /// </summary>
    private EyesightMoveStage currentStaget;
    private Animator targetAnimator;
    private float motionRangeDurationRate = 1f;
    private float currentStageLastingTime = 0f;
    private Vector2 dest = Vector2.zero;
    private Vector2 current = Vector2.zero;
    private Vector2 stageInit = Vector2.zero;
    private float currentStageDuration = 1f;

    private void Awake()
    {
        x_paramId = Animator.StringToHash(this.X_ParamName);
        y_paramId = Animator.StringToHash(this.Y_ParamName);
        this.targetAnimator = base.GetComponent<Animator>();
    }

    private void setAnimatorParam(Vector2 rate)
    {
        if (null != this.targetAnimator)
        {
            this.targetAnimator.SetFloat(x_paramId, rate.x);
            this.targetAnimator.SetFloat(y_paramId, rate.y);
        }
    }

    private void changeStage(EyesightMoveStage targetStage)
    {
        this.currentStaget = targetStage;
        switch (targetStage)
        {
            case EyesightMoveStage.FadeTo:
                // The rate comes from EyeSightFocus, so longer horizontal sweeps fade in more
                // slowly.
                this.currentStageLastingTime = this.fadeToDuration * this.motionRangeDurationRate;
                this.currentStageDuration = this.currentStageLastingTime;
                break;
            case EyesightMoveStage.Keep:
                this.currentStageLastingTime = this.keepDuration;
                this.currentStageDuration = this.keepDuration;
                // Snaps to the target so the hold begins exactly on it, even if the last
                // interpolated frame fell short.
                this.current = this.dest;
                break;
            case EyesightMoveStage.Reset:
                {
                    float offsetX = Mathf.Abs(this.current.x);
                    // Far-off-centre gazes take longer to return; with resetDuration 0.2 and |x|
                    // 0.9 the stage lasts 0.2*0.9/0.7, about 0.257 seconds.
                    if (motionRangeFix && offsetX > 0.7f)
                    {
                        this.currentStageLastingTime = this.resetDuration * offsetX / 0.7f;
                    }
                    else
                    {
                        this.currentStageLastingTime = this.resetDuration;
                    }
                    this.currentStageDuration = this.currentStageLastingTime;
                    this.dest = Vector2.zero;
                    break;
                }
            case EyesightMoveStage.Idle:
                this.currentStageLastingTime = 0f;
                this.currentStageDuration = 1f;
                this.current = Vector2.zero;
                this.dest = Vector2.zero;
                break;
            default:
                break;
        }
        // Captured after current is updated, so each stage interpolates from where the previous
        // one ended.
        this.stageInit = this.current;
        this.setAnimatorParam(this.current);
    }

    public void EyeSightFocus(Vector3 viewportPos, Camera cam)
    {
        if (null == this.ReferencePoint || null == this.targetAnimator)
        {
            return;
        }
        if (null == cam)
        {
            return;
        }

        Vector3 referencePos = cam.WorldToViewportPoint(this.ReferencePoint.position);
        Vector2 localpos = Vector2.zero;
        // Each side of the reference point is scaled separately, so both screen edges map to -1
        // and 1; with reference x 0.4, point 0.7 gives 0.3/0.6 = 0.5 and point 0 gives -1.
        if (viewportPos.x < referencePos.x)
        {
            localpos.x = (viewportPos.x - referencePos.x) / (referencePos.x);
        }
        else
        {
            localpos.x = (viewportPos.x - referencePos.x) / (1f - referencePos.x);
        }
        if (viewportPos.y < referencePos.y)
        {
            localpos.y = (viewportPos.y - referencePos.y) / (referencePos.y);
        }
        else
        {
            localpos.y = (viewportPos.y - referencePos.y) / (1f - referencePos.y);
        }
        this.dest = localpos;

        float travelX = Mathf.Abs(this.current.x - this.dest.x);
        // With travel 1.5 the rate becomes 2, doubling a 0.3 second fade to 0.6 seconds.
        if (this.motionRangeFix && travelX > 0.75f)
        {
            this.motionRangeDurationRate = travelX / 0.75f;
        }
        else
        {
            this.motionRangeDurationRate = 1f;
        }
        this.changeStage(EyesightMoveStage.FadeTo);
    }

    private void LateUpdate()
    {
        if (EyesightMoveStage.Idle == this.currentStaget)
        {
            return;
        }
        // A stage change uses up its frame with no interpolation step.
        if (this.currentStageLastingTime <= 0f)
        {
            switch (this.currentStaget)
            {
                case EyesightMoveStage.FadeTo:
                    this.changeStage(EyesightMoveStage.Keep);
                    break;
                case EyesightMoveStage.Keep:
                    this.changeStage(EyesightMoveStage.Reset);
                    break;
                case EyesightMoveStage.Reset:
                    this.changeStage(EyesightMoveStage.Idle);
                    break;
            }
            return;
        }
        // Progress p runs from 0 to 1 and sin(p·π/2) rises fast and then slows; halfway through
        // the time, the gaze is about 0.707 of the way there.
        this.current = Vector2.Lerp(this.stageInit, this.dest, Mathf.Sin(Mathf.PI * 0.5f * (1.0f - this.currentStageLastingTime / this.currentStageDuration)));
        // Decremented after interpolating, so a stage's first frame writes its start value
        // exactly; a negative remainder triggers the stage change on the next frame.
        this.currentStageLastingTime -= Time.deltaTime;
        this.setAnimatorParam(this.current);
    }
}
