/*
 * Destroys the Toast on the animator's object once playback of this animator state runs past the
 * state's length.
 */
using Tangle.App.UI.Unity;
using UnityEngine;

public class DestroyToastOnStateExit : StateMachineBehaviour
{
    Toast _toast;
    
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.TryGetComponent(out _toast);
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        var playbackTimeInSeconds = stateInfo.normalizedTime * stateInfo.length;
        // normalizedTime counts loops, so 1.1 of a 2 s state gives 2.2 s, past 2 s.
        if (playbackTimeInSeconds > stateInfo.length)
        {
            _toast.Destroy();
        }
    }
}
