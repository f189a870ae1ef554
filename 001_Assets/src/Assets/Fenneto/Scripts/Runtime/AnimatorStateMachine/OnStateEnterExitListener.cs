/*
 * Mirrors whether an animator state is active into a bool parameter: the named parameter turns
 * true on entering the state this behaviour sits on and false on leaving it.
 */
using UnityEngine;

public class OnStateEnterExitListener : StateMachineBehaviour
{
    [SerializeField] private string parameterName = default;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo,
        int layerIndex)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);
        animator.SetBool(parameterName, true);
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo,
        int layerIndex)
    {
        base.OnStateExit(animator, stateInfo, layerIndex);
        animator.SetBool(parameterName, false);
    }
}
