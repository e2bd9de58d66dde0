/*
 * Keeps an animator updating even when culled while this state is active.
 */
using UnityEngine;

public class AlwaysAnimatedBehavior : StateMachineBehaviour
{
    AnimatorCullingMode lastMode;
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Saved so exit restores whatever culling mode was set before entering.
        lastMode = animator.cullingMode;
        animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.cullingMode = lastMode;
    }
}
