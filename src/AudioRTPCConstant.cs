/*
 * Term value that returns a fixed Y number, clamped to its axis range when constructed and on
 * every ChangeValue.
 */
using System;
using UnityEngine;

[Serializable]
public class AudioRTPCConstant : IAudioRTPCValue
{
    [SerializeField] private AudioRTPC.YAxisType _yAxis;
    [SerializeField] private float _constantValue;

    public AudioRTPC.YAxisType YAxis
    {
        get => _yAxis;
        // Setting a new axis here does not re-clamp the stored value against that axis's range.
        set => _yAxis = value;
    }

    public float ConstantValue => _constantValue;
    
    public AudioRTPCConstant(AudioRTPC.YAxisType yType, float val=1f)
    {
        _yAxis = yType;
        _constantValue = AudioRTPC.ClampYValue(yType, val);
    }

    public AudioRTPCY GetValue(IAudioRTPCXProvider xProvider)
    {
        // xProvider is never read, so a constant can be evaluated with any provider.
        return new AudioRTPCY(_yAxis, _constantValue);
    }

    public void ChangeValue(float val)
    {
        _constantValue = AudioRTPC.ClampYValue(_yAxis, val);
    }
}
