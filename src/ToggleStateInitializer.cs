/*
 * On the first state entry where a Toggle sits on the animator's GameObject, pushes the toggle's
 * current value to the animator, then follows its changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleStateInitializer : StateMachineBehaviour
{
    static readonly int IsOn = Animator.StringToHash("isOn");
    protected Animator _animator;
    protected Toggle _toggle;
    bool _initialized;

    void OnDestroy()
    {
        if (_toggle)_toggle.onValueChanged.RemoveListener(OnToggleValueChanged);
    }

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // _initialized is set only once a Toggle was found, so without one every state entry
        // retries.
        if (_initialized) return;
        _animator = animator;

        if (!animator.GetComponent<Toggle>()) return;

        _toggle = animator.GetComponent<Toggle>();
        OnToggleValueChanged(_toggle.isOn);
        _toggle.onValueChanged.AddListener(OnToggleValueChanged);
        _initialized = true;
    }

    protected virtual void OnToggleValueChanged(bool value)
    {
        _animator.SetBool( IsOn, value );
    }
}
