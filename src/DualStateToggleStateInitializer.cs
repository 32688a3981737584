/// <summary>
/// Plays the normal on or off animator state matching the toggle's current isOn value on every
/// change.
/// </summary>
public class DualStateToggleStateInitializer : ToggleStateInitializer
{
    const string NormalIsOff = "Normal_IsOff";
    const string NormalIsOn = "Normal_IsOn";

    protected override void OnToggleValueChanged(bool value)
    {
        var state = _toggle.isOn ? NormalIsOn : NormalIsOff;
        _animator.Play(state);
    }
}
